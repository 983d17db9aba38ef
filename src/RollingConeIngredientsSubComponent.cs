/*
 * Moves, turns and scales each food item as a sheet is rolled into a cone, and can snapshot,
 * re-place or reset those items. RollIngredients does the per-frame work. For each item it first
 * updates alignAnimationTime, which GetSuckedInPosition, GetRotation and GetScale all read through
 * animation curves, so that call must come first. Items whose pulled-in position lies behind the
 * rolling plane are then wrapped around the rolling axis and pushed by pressure points, while the
 * rest keep the helper results. The other public methods read item transforms, write them back by
 * list index, or restore the stored original transform.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class RollingConeIngredientsSubComponent
{
    /// <summary>
    /// Writes its results into each food transform's local position, rotation and scale, so all
    /// values here share the local space of origTransform.position and the plane data. A null
    /// pressurePoints skips the pressure pass.
    /// </summary>
    public static void RollIngredients(RollingDataContainer rollingData, ConeRollShapeData coneRollData, List<RollIngredient> rollIngredients, List<RollingPressurePoint> pressurePoints)
    {
        Vector3 projectedNormalsUp = rollingData.rollingRoot.TransformDirection(coneRollData.rollingLocalPlane.normal);
        Vector3 projectedNormalsForward = Vector3Extensions.FindClosestVector(projectedNormalsUp, new Vector3[] { rollingData.rollingRoot.forward, -rollingData.rollingRoot.forward });
        Vector3 projectedRollingAxis = Vector3.ProjectOnPlane(coneRollData.rollingLocalAxis, rollingData.surfaceLocalPlane.normal);

        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient rollIngredient = rollIngredients[i];
            
            // Must run before the three helpers below, which evaluate their curves at the
            // alignAnimationTime stored here.
            SetAlignAnimationTime(rollingData, coneRollData, rollIngredient, projectedRollingAxis);

            Vector3 position = GetSuckedInPosition(rollingData, coneRollData, rollIngredient);

            // This side test uses the pulled-in position, while SetAlignAnimationTime tested the
            // original position.
            bool behindFoldingPlane = coneRollData.rollingLocalPlane.SameSide(coneRollData.behindRollingPlane, position);
            
            Quaternion rotation = GetRotation(rollingData, coneRollData, rollIngredient, projectedRollingAxis, behindFoldingPlane);
            
            Vector3 scale = GetScale(rollingData, coneRollData, rollIngredient, behindFoldingPlane);
            // Kept from before any pressure scaling, so every pressure point lerps toward the same
            // helper scale while scale itself compounds across points.
            Vector3 origScale = scale;

            Vector3 worldPosition;
            Quaternion worldRotation;

            float distanceToFolding = coneRollData.rollingLocalPlane.GetDistanceToPoint(position);
            float distanceToComposingMesh = rollingData.surfaceLocalPlane.GetDistanceToPoint(position);

            if (behindFoldingPlane)
            {
                // Point on the cone centre line raised to the item's own height above the surface
                // plane, so vectorToPoint measures distance along the cone.
                Vector3 center = coneRollData.coneCenterLocalPos + rollingData.surfaceLocalPlane.normal * (distanceToComposingMesh);
                Vector3 vectorToPoint = position - center;
                float angleToPoint = Vector3.Angle(vectorToPoint, projectedRollingAxis) * Mathf.Deg2Rad;
                float distanceToPoint = vectorToPoint.magnitude; // Includes vertical component.

                // Horizontal part of vectorToPoint. Only its sign along the rolling axis is used,
                // to choose which side of the centre the point lands on once it is laid into the
                // rolling plane with its full length.
                Vector3 vectorAlignedWithProjectedNormals = Vector3.ProjectOnPlane(vectorToPoint, rollingData.surfaceLocalPlane.normal);

                // Horizontal plane
                Vector3 newPositionProjected = Vector3.ProjectOnPlane(vectorToPoint, coneRollData.rollingLocalPlane.normal).normalized * distanceToPoint * Mathf.Sign(Vector3.Dot(vectorAlignedWithProjectedNormals, projectedRollingAxis));
                Vector3 newPosition = center + newPositionProjected;

                // The turn grows with the point's angle away from the rolling axis, scaled by
                // coneAngleSpeed, and its sign follows rollingDirection. Example: 30° off the axis
                // with coneAngleSpeed 2 gives about 1.05 rad, negated for clockwise.
                float deltaAngle = (angleToPoint * coneRollData.coneAngleSpeed) * (coneRollData.rollingDirection == RollingDirection.CouterClockwise ? 1f : -1f);

                // Cone radius widens linearly with distance from the centre: initRadius 0.1,
                // radiusGrowth 0.2 and a point 1.5 away give 0.4.
                float radius = coneRollData.initRadius + (distanceToPoint * coneRollData.radiusGrowth);

                float heightFromPlane = radius - distanceToComposingMesh;

                Quaternion deltaRot = Quaternion.AngleAxis(deltaAngle * Mathf.Rad2Deg, coneRollData.rollingLocalAxis);
                Vector3 up = (deltaRot * -rollingData.surfaceLocalPlane.normal).normalized * heightFromPlane;
                // The wrap circle's centre is newPosition lifted by radius minus height, and up
                // swings out from there by the same length. Example: height 0, radius 0.3 and
                // deltaAngle 0 give +0.3 then -0.3 along the normal, leaving the item at
                // newPosition; as deltaAngle grows the item travels round that circle.
                Vector3 localWorldPosition = newPosition + rollingData.surfaceLocalPlane.normal * (radius - distanceToComposingMesh) + up;

                if (pressurePoints != null)
                {
                    Vector3 addVector = Vector3.zero;
                    for (int j = 0; j < pressurePoints.Count; j++)
                    {
                        RollingPressurePoint pressurePoint = pressurePoints[j];

                        float moveDistectCenterToPoint = Vector3.Distance(pressurePoint.closestPointOnRollPlane, localWorldPosition);
                        Vector3 dragPointToCenter = (localWorldPosition - pressurePoint.closestPointOnRollPlane);
                        Vector3 projected = Vector3.Project(dragPointToCenter, coneRollData.rollingLocalAxis);
                        // Only the offset along the rolling axis counts, and dividing by 0.2 turns
                        // it into the curve input, so 0.1 along the axis evaluates
                        // ingredientPressureMoveCurve at 0.5.
                        float projectedMagn = projected.magnitude/0.2f;

                        float zoneCoverage = (distanceToFolding-0.2f)/0.2f; //0.2f = pinch range in roll management

                        float moveMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientPressureMoveCurve.Evaluate(projectedMagn);
                        // zoneCoverage is 0 at 0.2 from the rolling plane and 1 at 0.4, fading the
                        // push in as the item moves further past the plane.
                        float inMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientPressureLerpInCurve.Evaluate(zoneCoverage);
                        float mod = moveMod * inMod * 0.2f;

                        // Each point pushes the item along the rolling axis away from itself,
                        // capped at mod times pressure; pushes from several points add up.
                        addVector += Vector3.ClampMagnitude(projected, mod*pressurePoint.pressure);

                        // Pulls scale toward origScale: with origScale 0.8 on an axis and
                        // pullMod*timeMod 0.5, addScale is 0.9 on that axis, and Scale multiplies
                        // it in once per point.
                        Vector3 addScale = Vector3.Lerp(Vector3.one, origScale, pressurePoints[j].pullMod * pressurePoints[j].timeMod);

                        scale.Scale(addScale);
                    }

                    localWorldPosition += addVector;
                }

                worldPosition = localWorldPosition;

                // The wrap turn is applied on top of the aligned rotation, so the item turns with
                // the surface it sits on.
                worldRotation = (deltaRot * rotation);
            }
            else
            {
                // Items still in front of the rolling plane get only the pull-in, alignment and
                // scale from the helpers.
                worldPosition = position;
                worldRotation = rotation;
            }

            rollIngredient.food.transform.localPosition = worldPosition;
            rollIngredient.food.transform.localRotation = worldRotation;
            rollIngredient.food.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Stores 1 for items whose original position is already behind the rolling plane. Otherwise it
    /// compares the angle from the cone centre to the item against the angle to a point just inside
    /// the start plane. Example: 30° from the rolling axis with the corner at 60° gives 1 - 0.5 =
    /// 0.5; on the axis it is 1, and at or beyond the corner angle the clamp gives 0.
    /// </summary>
    private static void SetAlignAnimationTime(RollingDataContainer rollingData, ConeRollShapeData coneRollData, RollIngredient rollIngredient, Vector3 projectedRollingAxis)
    {
        bool behindFoldingPlane = coneRollData.rollingLocalPlane.SameSide(coneRollData.behindRollingPlane, rollIngredient.origTransform.position);

        if (behindFoldingPlane)
        {
            rollIngredient.alignAnimationTime = 1;
        }
        else
        {
            Vector3 origPosition = rollIngredient.origTransform.position;

            float distanceToComposingMesh = rollingData.surfaceLocalPlane.GetDistanceToPoint(origPosition);
            Vector3 center = coneRollData.coneCenterLocalPos + rollingData.surfaceLocalPlane.normal * (distanceToComposingMesh);
            Vector3 vectorToPointFromCenter = origPosition - center;

            Vector3 cornerDir = coneRollData.startLocalPlane.ClosestPointOnPlane(rollIngredient.origTransform.position) - coneRollData.startLocalPlane.normal * 0.2f; //-0.2f...just jiggle it so it doesnt come out all the way
            Vector3 vectorToCornerFromCenter = cornerDir - coneRollData.coneCenterLocalPos;

            float angleToRollAxis = Vector3.Angle(vectorToPointFromCenter, projectedRollingAxis);
            float angleToCorner = Vector3.Angle(vectorToPointFromCenter, vectorToCornerFromCenter);
            float alignTime = Mathf.Clamp01(1f - (angleToRollAxis / angleToCorner));
            rollIngredient.alignAnimationTime = alignTime;
        }
    }
    
    /// <summary>
    /// Returns the original position unless the item sits farther from the local origin than
    /// rollBounds allows for its size, or counts as big. In those cases it computes a pulled-in
    /// target and lerps toward it by ingredientAlignCylinderCurve at alignAnimationTime. With no
    /// mesh the bounds stay empty and every extent is zero.
    /// </summary>
    private static Vector3 GetSuckedInPosition(RollingDataContainer rollingData, ConeRollShapeData coneRollData, RollIngredient rollIngredient)
    {
        Bounds ingredientBounds = new Bounds();

        if (rollIngredient != null && rollIngredient.food != null && rollIngredient.food.meshFilter != null)
        {
            ingredientBounds = rollIngredient.food.meshFilter.sharedMesh.bounds;
        }

        float extentX = ingredientBounds.extents.x;
        float extentY = ingredientBounds.extents.y;
        // Z counts double in the size measure used for the limits below.
        float extentZ = ingredientBounds.extents.z * 2;
        float maxExtent = Mathf.Max(extentX, extentY, extentZ);

        // Is the item so big that i needs center alignment?
        bool isBigIngredient = maxExtent > 0.4f || ingredientBounds.extents.z > (coneRollData.initRadius + coneRollData.radiusGrowth*0.4f);

        float distanceToCenterOrig = Vector3.Magnitude(rollIngredient.origTransform.position);
        // Half-width of the roll area minus the item's largest extent, never negative. Example:
        // rollBounds.extents.x 1.0 and maxExtent 0.15 allow 0.85, so an item 1.0 from the origin
        // is moved in.
        float allowedDistance = Mathf.Max(0,(rollingData.rollBounds.extents.x - maxExtent));

        if (distanceToCenterOrig <= allowedDistance && !isBigIngredient) return rollIngredient.origTransform.position;

        float heightFromPlane = Mathf.Abs(rollingData.surfaceLocalPlane.GetDistanceToPoint(rollIngredient.origTransform.position));

        Vector3 projectedOrigPosition = rollingData.surfaceLocalPlane.normal * heightFromPlane;
        Vector3 projectedOrigPositionDir = (rollIngredient.origTransform.position - projectedOrigPosition).normalized;
        // Keeps the item's height along the surface normal and places it allowedDistance out from
        // the normal line through the origin, along its original direction.
        Vector3 newPosition = projectedOrigPosition + projectedOrigPositionDir * allowedDistance;

        if (isBigIngredient) //make big ingredients align with the middle
        {
            // Big items are lifted to 0.7 of the cone radius at their distance from the centre, in
            // place of their own height, with the same sideways offset.
            Vector3 center = coneRollData.coneCenterLocalPos + rollingData.surfaceLocalPlane.normal * (heightFromPlane);
            Vector3 vectorToPoint = rollIngredient.origTransform.position - center;
            float distanceToPoint = vectorToPoint.magnitude;
            float radius = coneRollData.initRadius + (distanceToPoint * coneRollData.radiusGrowth);

            float sizeMod = 0.7f;

            float distCenterForBigIngredients = radius*sizeMod;

            Vector3 pushAlongNormalForBigIngredients = rollingData.surfaceLocalPlane.normal * distCenterForBigIngredients;

            newPosition = pushAlongNormalForBigIngredients + projectedOrigPositionDir * allowedDistance;
        }

        //Make sure that ingredients dont fall inside roll when being predominantly in corner
        Vector3 centerToNewPos = (newPosition - coneRollData.coneCenterLocalPos);
        // True when the target is closer to the cone centre than maxExtent plus twice
        // centerDistanceFromCorners; the item is then moved out to exactly that distance along the
        // same direction.
        bool ifCan = centerToNewPos.magnitude- coneRollData.centerDistanceFromCorners*2f < maxExtent;
        if (ifCan)
        {
            newPosition = coneRollData.coneCenterLocalPos + centerToNewPos.normalized * (maxExtent + coneRollData.centerDistanceFromCorners * 2f);
        }

        float alignCurveValue = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignCylinderCurve.Evaluate(rollIngredient.alignAnimationTime);
        // A curve value of 0 keeps the original position, and 1 uses the full target.
        Vector3 lerpedNewPos = Vector3.Lerp(rollIngredient.origTransform.position, newPosition, alignCurveValue);

        return lerpedNewPos;
    }

    /// <summary>
    /// Nearly round items keep their original rotation unless they are big; nearly round means the
    /// long side is under 1.2 times the short side, measured on X and Y only. Otherwise it takes
    /// whichever sign of the item's long local axis is nearer the start rolling axis and turns it
    /// onto the current rolling axis, then lerps toward that by ingredientAlignConeCurve.
    /// </summary>
    private static Quaternion GetRotation(RollingDataContainer rollingData, ConeRollShapeData coneRollData, RollIngredient rollIngredient, Vector3 projectedRollingAxis, bool behindFoldingPlane)
    {
        Bounds ingredientBounds = rollIngredient.food.meshFilter.sharedMesh.bounds;
        float extentX = ingredientBounds.extents.x;
        float extentY = ingredientBounds.extents.y;

        // maxExtent here covers only X and Y, so the 0.4 size test can class an item differently
        // from GetSuckedInPosition, which also weighs doubled Z.
        float maxExtent = Mathf.Max(extentX, extentY);
        float minExtent = Mathf.Min(extentX, extentY);

        // Is the item so big that i needs center alignment?
        bool isBigIngredient = maxExtent > 0.4f || ingredientBounds.extents.z > (coneRollData.initRadius + coneRollData.radiusGrowth*0.4f);

        // The long local axis is right when the X extent is larger and up otherwise, turned by the
        // original rotation.
        Vector3 projectedLocalAxisOfIngredient = rollIngredient.origTransform.rotation * (extentX > extentY ? Vector3.right : Vector3.up);

        if (maxExtent / minExtent < 1.2f && !isBigIngredient)
        {
            return rollIngredient.origTransform.rotation;
        }
        
        Vector3 realWorldRollAxisAlligned = Vector3Extensions.FindClosestVector(Vector3.ProjectOnPlane(coneRollData.startRollingLocalAxis, rollingData.surfaceLocalPlane.normal), new Vector3[] { projectedLocalAxisOfIngredient, -projectedLocalAxisOfIngredient });
        Quaternion orientationOfRealWorldRollAxis = Quaternion.FromToRotation(realWorldRollAxisAlligned, projectedRollingAxis);
        Quaternion orientationOfRealWorldRollAxisWithIngredientRot = (orientationOfRealWorldRollAxis * rollIngredient.origTransform.rotation);

        if (isBigIngredient)
        {
            Vector3 projectedNormal = Vector3.ProjectOnPlane(coneRollData.rollingLocalAxis, rollingData.surfaceLocalPlane.normal);

            // Big items are also tilted from the flat projected roll axis up to the cone's actual
            // rolling axis.
            Quaternion orientationOfProjectedRollAxis = Quaternion.FromToRotation(projectedNormal, coneRollData.rollingLocalAxis);
            orientationOfRealWorldRollAxisWithIngredientRot = orientationOfProjectedRollAxis * orientationOfRealWorldRollAxisWithIngredientRot;
        }

        float alignCurveValue = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignConeCurve.Evaluate(rollIngredient.alignAnimationTime);
        Quaternion lerpedOrientationOfRealWorldRollAxis = Quaternion.Lerp(rollIngredient.origTransform.rotation, orientationOfRealWorldRollAxisWithIngredientRot, alignCurveValue);
        
        return lerpedOrientationOfRealWorldRollAxis;
    }

    /// <summary>
    /// Multiplies the original local scale by a factor chosen from the item's shape. Each axis of
    /// the factor starts at one and moves toward its limit as the curves at alignAnimationTime
    /// rise.
    /// </summary>
    private static Vector3 GetScale(RollingDataContainer rollingData, ConeRollShapeData coneRollData, RollIngredient rollIngredient, bool behindFoldingPlane)
    {
        Bounds ingredientBounds = rollIngredient.food.meshFilter.sharedMesh.bounds;

        float extentX = ingredientBounds.extents.x;
        float extentY = ingredientBounds.extents.y;
        // Z reuses the smaller of the X and Y extents, so the sort ranks only the X and Y sizes.
        float extentZ = Mathf.Min(extentX, extentY);

        float[] extents = new float[] { extentX, extentY, extentZ };
        Array.Sort(extents);
        float maxExtent = extents[extents.Length - 1];
        // With Z equal to the smaller of X and Y, the sorted array is [small, small, large]: X 0.1
        // and Y 0.3 give maxExtent 0.3 and minExtent 0.1.
        float minExtent = extents[extents.Length - 2];
        
        Vector3 resultingScale = Vector3.one;

        Vector2 scaleCurveValue = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignScaleCurve.Evaluate(rollIngredient.alignAnimationTime, 1);

        float initRadius = coneRollData.initRadius + (coneRollData.radiusGrowth * 1);// Assume it will be attached at the edge;

        float sizeMod = 0.85f;

        if (maxExtent / minExtent < 1.2f)
        {
            // Round items shrink uniformly toward 0.85 times the cone radius over their largest
            // extent, with the ratio capped at 1. Example: radius 0.3 and maxExtent 0.5 give 0.85
            // × 0.6 = 0.51.
            float sizeLimit = sizeMod * Mathf.Clamp01(initRadius/ maxExtent);
            float cylinderCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignCylinderCurve.Evaluate(rollIngredient.alignAnimationTime);
            resultingScale = Vector3.one * Mathf.Lerp(1, sizeLimit, cylinderCurve);
        }
        // Sausage that is alignto the cone's side
        else if (extentX >= extentY)
        {
            float sizeLimit = sizeMod * Mathf.Clamp01(initRadius/ minExtent);
            // The long X axis grows toward 1.2 by the curve's x value, while the two cross-section
            // axes shrink toward the radius limit by its y value.
            resultingScale.x = Mathf.Lerp(1, 1.2f, scaleCurveValue.x);
            resultingScale.y = Mathf.Lerp(1, sizeLimit, scaleCurveValue.y);
            resultingScale.z = Mathf.Lerp(1, sizeLimit, scaleCurveValue.y);
        }
        else if (extentY > extentX)
        {
            float sizeLimit = sizeMod * Mathf.Clamp01(initRadius / minExtent);
            // Same as the X case with the roles swapped, so Y is the long axis.
            resultingScale.x = Mathf.Lerp(1, sizeLimit, scaleCurveValue.y);
            resultingScale.y = Mathf.Lerp(1, 1.2f, scaleCurveValue.x);
            resultingScale.z = Mathf.Lerp(1, sizeLimit, scaleCurveValue.y);
        }

        Vector3 lerpedScale = rollIngredient.origTransform.localScale;
        lerpedScale.Scale(resultingScale);
        return lerpedScale;
    }

    /// <summary>
    /// Writes the stored original position, rotation and scale back into each food's local
    /// transform, undoing RollIngredients.
    /// </summary>
    public static void ResetIngredients(List<RollIngredient> rollIngredients)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient rollIngredient = rollIngredients[i];

            rollIngredient.food.transform.localPosition = rollIngredient.origTransform.position;
            rollIngredient.food.transform.localRotation = rollIngredient.origTransform.rotation;
            rollIngredient.food.transform.localScale = rollIngredient.origTransform.localScale;
        }

    }

    /// <summary>
    /// Collects world-space positions, unlike the local values RollIngredients writes. The list
    /// follows the order of rollIngredients, so RePivotIngredients can pair entries by index.
    /// </summary>
    public static List<Vector3> GetIngredientsWorldPositions(List<RollIngredient> rollIngredients)
    {
        List<Vector3> worldPositions = new List<Vector3>();

        for (int i = 0; i < rollIngredients.Count; i++)
        {
            worldPositions.Add(rollIngredients[i].food.transform.position);
        }

        return worldPositions;
    }

    public static List<TransformState> GetIngredientsWorldPositionsAndRotation(List<RollIngredient> rollIngredients)
    {
        List<TransformState> worldPositions = new List<TransformState>();

        for (int i = 0; i < rollIngredients.Count; i++)
        {
            worldPositions.Add(new TransformState(rollIngredients[i].food.transform));
        }

        return worldPositions;
    }

    /// <summary>
    /// Pairs positions with items by index, so worldPositions needs at least as many entries. The
    /// rotation is applied on top of each item's current world rotation rather than replacing it.
    /// </summary>
    public static void RePivotIngredients(List<RollIngredient> rollIngredients, List<Vector3> worldPositions, Quaternion rotation)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient rollIngredient = rollIngredients[i];

            rollIngredient.food.transform.position = worldPositions[i];
            rollIngredient.food.transform.rotation = rotation * rollIngredient.food.transform.rotation;
        }
    }

    /// <summary>
    /// Sets world position and rotation together from states such as those from
    /// GetIngredientsWorldPositionsAndRotation, matched by index.
    /// </summary>
    public static void RePivotIngredients(List<RollIngredient> rollIngredients, List<TransformState> worldStates)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            rollIngredients[i].food.transform.SetPositionAndRotation(worldStates[i].position, worldStates[i].rotation);
        }
    }

    public static void Bake(List<RollIngredient> rollIngredients)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient rollIngredient = rollIngredients[i];
        }
    }
}
