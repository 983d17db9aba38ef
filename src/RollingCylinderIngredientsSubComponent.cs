/*
 * Wraps ingredient objects around a rolling cylinder. For each ingredient, RollIngredients first
 * advances its align animation time. From that time it derives a pulled-in position, an
 * axis-aligned rotation and a stretched scale. Points on the rolled side of the roll plane are
 * wound around the cylinder, pushed sideways by pressure points and rescaled, while the others
 * keep the pulled-in pose. The remaining helpers restore the stored original transforms, or
 * snapshot world poses and write them back by list index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RollingCylinderIngredientsSubComponent
{
    public static void RollIngredients(RollingDataContainer rollingData, CylinderRollShapeData cylinderRolldata, List<RollIngredient> rollIngredients, List<RollingPressurePoint> pressurePoints)
    {
        for(int i =0; i < rollIngredients.Count; i++)
        {
            RollIngredient rollIngredient = rollIngredients[i];

            // Must run before the position, rotation and scale steps, which all read
            // alignAnimationTime.
            SetAlignAnimationTime(rollingData, cylinderRolldata, rollIngredient);

            Vector3 worldSuckedInPosition = GetSuckedInPosition(rollingData, cylinderRolldata, rollIngredient);

            // True when the pulled-in point lies on the same side of the roll plane as the
            // behindRollingPlane point; only those points are wound onto the cylinder.
            bool isOnInfrontCylinderSide = cylinderRolldata.rollingLocalPlane.SameSide(cylinderRolldata.behindRollingPlane, worldSuckedInPosition);

            Quaternion newRotation = GetRotation(rollingData, cylinderRolldata, rollIngredient);

            float distanceToRollPlane = cylinderRolldata.rollingLocalPlane.GetDistanceToPoint(worldSuckedInPosition);

            Vector3 newPosition;
            Quaternion totalRotation;

            Vector3 newScale = GetScale(rollingData, cylinderRolldata, rollIngredient);

            // Copy of the GetScale result, reused below as the target of the pressure scaling.
            Vector3 origScale = newScale;
            if(isOnInfrontCylinderSide)
            {
                Vector3 closestPointOnPlane = cylinderRolldata.rollingLocalPlane.ClosestPointOnPlane(worldSuckedInPosition);

                float distToStartPlane = Mathf.Abs(cylinderRolldata.startLocalPlane.GetDistanceToPoint(worldSuckedInPosition));

                float distToSurface = Mathf.Abs(rollingData.surfaceLocalPlane.GetDistanceToPoint(worldSuckedInPosition));
                
                // One circumference of distance is one full turn: with a circumference of 0.6, a
                // point 0.15 from the roll plane turns 0.25 × 360 = 90°.
                float fractionRotation = Mathf.Abs(distanceToRollPlane) / cylinderRolldata.rollingLocalCircumference;

                float squeezeAmount = Mathf.Clamp01(distToStartPlane / 2f);

                float squeezeRadiusMod = 1f;

                // A point d above the surface ends up radius − d from the wound center, so points
                // that sit higher wind tighter.
                float rollRadius = cylinderRolldata.rollingLocalRadius * squeezeRadiusMod - distToSurface;

                Quaternion rollingRotation = Quaternion.AngleAxis(fractionRotation * 360f, cylinderRolldata.rollingLocalAxis);
                Vector3 rollingOffset = (rollingRotation * -rollingData.surfaceLocalPlane.normal).normalized * rollRadius;
                
                // At 0° the offset is −normal times (radius − d) and cancels the raise, so the
                // wound point starts exactly at its closest point on the roll plane and the wrap
                // has no jump there.
                Vector3 cylinderSurfacePos = closestPointOnPlane + rollingData.surfaceLocalPlane.normal * (cylinderRolldata.rollingLocalRadius - distToSurface) + rollingOffset;

                if(pressurePoints != null)
                {
                    Vector3 compensatingVector = Vector3.zero;
                    for (int j = 0; j < pressurePoints.Count; j++)
                    {
                        RollingPressurePoint pressurePoint = pressurePoints[j];

                        float distPressureToPoint = Vector3.Distance(pressurePoint.closestPointOnRollPlane, cylinderSurfacePos);
                        Vector3 pressureToPointVector = cylinderSurfacePos - pressurePoint.closestPointOnRollPlane;

                        // Only the part along the roll axis is kept, so pressure pushes
                        // ingredients sideways along the cylinder.
                        Vector3 projectedPressureToPointVector = Vector3.Project(pressureToPointVector , cylinderRolldata.rollingLocalAxis);

                        // Side distance in units of 0.2: 0.1 along the axis reads the move curve
                        // at 0.5.
                        float axisVectorMag = projectedPressureToPointVector.magnitude / 0.2f;

                        // The fade-in input is 0 at 0.2 units from the roll plane and 1 at 0.4;
                        // for example, 0.3 gives 0.5.
                        float pressureMod = (Mathf.Abs(distanceToRollPlane) - 0.2f)/0.2f;

                        float dirCurveMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientPressureMoveCurve.Evaluate(axisVectorMag);
                        float fadeInCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientPressureLerpInCurve.Evaluate(pressureMod);

                        float finalSqueezeVectorMeg = dirCurveMod * fadeInCurve * 0.2f;

                        // ClampMagnitude caps each push at curve × fade × 0.2 × pressure and never
                        // makes it longer than the projected offset itself; the pushes from all
                        // points add up.
                        compensatingVector += Vector3.ClampMagnitude(projectedPressureToPointVector, finalSqueezeVectorMeg * pressurePoint.pressure);

                        // Blends from no change toward the GetScale result by pullMod × timeMod
                        // and multiplies the result in per point: origScale (1.2,0.85,0.85) at 0.5
                        // multiplies by (1.1,0.925,0.925).
                        Vector3 deltaScaleVec = Vector3.Lerp(Vector3.one, origScale, pressurePoint.pullMod * pressurePoint.timeMod);
                        newScale.Scale(deltaScaleVec);
                    }
                    cylinderSurfacePos += compensatingVector;
                }

                newPosition = cylinderSurfacePos;

                // The wind rotation is applied on top of the aligned rotation.
                totalRotation = rollingRotation * newRotation;
            }
            else
            {
                // Points not yet rolled keep the pulled-in pose without any pressure effect.
                newPosition = worldSuckedInPosition;
                totalRotation = newRotation;
            }

            rollIngredient.food.transform.localPosition = newPosition;
            rollIngredient.food.transform.localRotation = totalRotation;
            rollIngredient.food.transform.localScale = newScale;
        }
    }

    /// <summary>
    /// Sets alignAnimationTime in the range 0..1 from the original position rather than the
    /// animated one.
    /// </summary>
    private static void SetAlignAnimationTime(RollingDataContainer rollingData, CylinderRollShapeData cylinderRollData, RollIngredient rollIngredient)
    {
        float distToRollPlane = cylinderRollData.rollingLocalPlane.GetDistanceToPoint(rollIngredient.origTransform.position);
        float distToStartPlane = Mathf.Abs(cylinderRollData.startLocalPlane.GetDistanceToPoint(rollIngredient.origTransform.position));
        // 1 when the signed roll-plane distance is 0 or less; otherwise 1 minus its ratio to the
        // start-plane distance, so 0.1 over 0.4 gives 0.75, and the value is 0 once the ratio
        // reaches 1.
        float distToStartPlaneMod = distToRollPlane > 0f ? 1f - Mathf.Clamp01(distToRollPlane / distToStartPlane) : 1f;
        // Far from the start plane the value is set directly; within 0.2 units it ramps toward 1,
        // or toward 0 when the target is 0, at one full sweep per 0.2 s, so it does not snap.
        if (distToStartPlane > 0.2f)
        {
            rollIngredient.alignAnimationTime = distToStartPlaneMod;
        }
        else
        {
            float animDir = distToStartPlaneMod > 0f ? 1f : -1f;
            float animationTime = Mathf.Clamp01(rollIngredient.alignAnimationTime + animDir * Time.deltaTime / 0.2f);
            rollIngredient.alignAnimationTime = animationTime;
        }
    }

    private static Vector3 GetSuckedInPosition(RollingDataContainer rollingData, CylinderRollShapeData cylinderRollData, RollIngredient rollIngredient)
    {
        // Empty bounds keep all sizes at 0 when the food, or its mesh filter, is missing.
        Bounds foodBounds = new Bounds();
        if(rollIngredient != null && rollIngredient.food != null && rollIngredient.food.meshFilter != null)
        {
            foodBounds = rollIngredient.food.meshFilter.sharedMesh.bounds;
        }

        float foodSizeX = foodBounds.extents.x;
        float foodSizeY = foodBounds.extents.y;
        // Z uses the full size, while x and y use half sizes.
        float foodSizeZ = foodBounds.extents.z * 2f;

        float foodLargestSide = Mathf.Max(new float[] { foodSizeX, foodSizeY, foodSizeZ });

        float distToCenter = Vector3.Magnitude(rollIngredient.origTransform.position);
        // Example: a roll-bounds half-width of 1 and a largest side of 0.1 give 0.8, so a point
        // 0.5 from the local origin is returned unchanged.
        float minAllowedDist = Mathf.Max(0f, rollingData.rollBounds.extents.x * 0.9f - foodLargestSide);

        if (distToCenter <= minAllowedDist)
        {
            return rollIngredient.origTransform.position;
        }

        float distToSurface = Mathf.Abs(rollingData.surfaceLocalPlane.GetDistanceToPoint(rollIngredient.origTransform.position));

        // Points farther out are placed minAllowedDist from a center lifted radius along the
        // surface normal, in the direction of the original point, and blended in by the align
        // curve.
        Vector3 cylinderCenter = rollingData.surfaceLocalPlane.normal * cylinderRollData.rollingLocalRadius;
        Vector3 origToCenterVector = (rollIngredient.origTransform.position - cylinderCenter).normalized;

        Vector3 clampedWorldPosition = cylinderCenter + origToCenterVector * minAllowedDist;

        float ingredientRollAlignMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignCylinderCurve.Evaluate(rollIngredient.alignAnimationTime);

        Vector3 worldSuckedInPosition = Vector3.Lerp(rollIngredient.origTransform.position, clampedWorldPosition, ingredientRollAlignMod);

        return worldSuckedInPosition;
    }

    private static Quaternion GetRotation(RollingDataContainer rollingData, CylinderRollShapeData cylinderRollData, RollIngredient rollIngredient)
    {
        Bounds foodBounds = rollIngredient.food.meshFilter.sharedMesh.bounds;

        float foodSizeX = foodBounds.extents.x;
        float foodSizeY = foodBounds.extents.y;

        float foodLargestSide = Mathf.Max(foodSizeX, foodSizeY);
        float foodSmallestSide = Mathf.Min(foodSizeX, foodSizeY);

        //flat. dont touch
        if (foodLargestSide / foodSmallestSide < 1.2f && foodLargestSide < cylinderRollData.rollingLocalRadius)
        {
            return rollIngredient.origTransform.rotation;
        }

        // Long axis in the shared space; when the two sizes are equal, the local up axis is
        // chosen.
        Vector3 longestAxis = rollIngredient.origTransform.rotation * (foodSizeX > foodSizeY ? Vector3.right : Vector3.up);
        // 0 means not chosen yet; the sign is fixed on first use so the ingredient does not flip
        // later, and it picks whichever of the roll axis or its opposite is nearer, so the turn is
        // at most 90°.
        if (rollIngredient.rollAlignDirection == 0f)
        {
            float largestVectorAngle = Vector3.Angle(longestAxis, cylinderRollData.rollingLocalAxis);
            float smallestVectorAngle = Vector3.Angle(longestAxis, -cylinderRollData.rollingLocalAxis);

            rollIngredient.rollAlignDirection = largestVectorAngle < smallestVectorAngle ? 1f : -1f;
        }

        Vector3 dirAxis = cylinderRollData.rollingLocalAxis * rollIngredient.rollAlignDirection;

        Quaternion dirRotation = Quaternion.FromToRotation(longestAxis, dirAxis);

        Quaternion dirVectorRotation = dirRotation * rollIngredient.origTransform.rotation;

        float ingredientRollAlignMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignCylinderCurve.Evaluate(rollIngredient.alignAnimationTime);

        // Blends from the original rotation toward the aligned one using the same align curve as
        // the position.
        Quaternion worldSuckedInRotation = Quaternion.Lerp(rollIngredient.origTransform.rotation, dirVectorRotation, ingredientRollAlignMod);

        return worldSuckedInRotation;
    }

    private static Vector3 GetScale(RollingDataContainer rollingData, CylinderRollShapeData cylinderRollData, RollIngredient rollIngredient)
    {
        Bounds foodBounds = rollIngredient.food.meshFilter.sharedMesh.bounds;

        float foodSizeX = foodBounds.extents.x;
        float foodSizeY = foodBounds.extents.y;
        float foodSizeZ = foodBounds.extents.z;
        float[] foodSideVectorVals = new float[3] { foodSizeX, foodSizeY, foodSizeZ };
        // Sorted ascending, so the last two entries are the largest and second-largest
        // half-extents.
        Array.Sort(foodSideVectorVals);

        float foodLargestSide = foodSideVectorVals[foodSideVectorVals.Length - 1];
        float foodNextLargestSide = foodSideVectorVals[foodSideVectorVals.Length - 2];

        Vector3 totalScale = Vector3.one;

        Vector2 fullFlatternCurveMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignScaleCurve.Evaluate(rollIngredient.alignAnimationTime);

        //flat. dont touch
        if (foodLargestSide / foodNextLargestSide < 1.2f && foodLargestSide < cylinderRollData.rollingLocalRadius)
        {
            float maxScale = 0.85f;
            // Inside this branch the largest side is below the radius, so the clamp yields 1 and
            // the target is always 0.85.
            float fitInScale = maxScale * Mathf.Clamp01(cylinderRollData.rollingLocalRadius / foodLargestSide);

            float ingredientRollAlignMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientAlignCylinderCurve.Evaluate(rollIngredient.alignAnimationTime);


            totalScale = Vector3.one * Mathf.Lerp(1f, fitInScale, ingredientRollAlignMod);
        }
        else if (foodSizeX >= foodSizeY /*wide*/)
        {
            float maxScale = 0.85f;

            // The second-largest side sets the squeeze: a radius of 0.1 over a side of 0.2 gives
            // 0.425, while a side at or below the radius gives 0.85.
            float fitInScale = maxScale * Mathf.Clamp01(cylinderRollData.rollingLocalRadius / foodNextLargestSide);

            // The curve's x drives the stretch of the long axis up to 1.2, and its y drives the
            // squeeze of the other two axes.
            totalScale.x = Mathf.Lerp(1f, 1.2f, fullFlatternCurveMod.x);
            totalScale.y = Mathf.Lerp(1f, fitInScale, fullFlatternCurveMod.y);
            totalScale.z = Mathf.Lerp(1f, fitInScale, fullFlatternCurveMod.y);
        }
        else if (foodSizeY > foodSizeX /*thick*/)
        {
            float maxScale = 0.85f;

            float fitInScale = maxScale * Mathf.Clamp01(cylinderRollData.rollingLocalRadius / foodNextLargestSide);

            totalScale.x = Mathf.Lerp(1f, fitInScale, fullFlatternCurveMod.y);
            totalScale.y = Mathf.Lerp(1f, 1.2f, fullFlatternCurveMod.x);
            totalScale.z = Mathf.Lerp(1f, fitInScale, fullFlatternCurveMod.y);
        }

        // The factor multiplies the stored original scale rather than replacing it.
        Vector3 origScale = rollIngredient.origTransform.localScale;
        origScale.Scale(totalScale);

        return origScale;
    }

    /// <summary>
    /// Writes the stored original values back as local position, rotation and scale, undoing
    /// RollIngredients.
    /// </summary>
    public static void ResetIngredients(List<RollIngredient> rollIngredients)
    {
        for(int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient ingredient = rollIngredients[i];

            ingredient.food.transform.localPosition = ingredient.origTransform.position;
            ingredient.food.transform.localRotation = ingredient.origTransform.rotation;
            ingredient.food.transform.localScale = ingredient.origTransform.localScale;
        }
    }

    /// <summary>
    /// Snapshots world positions in list order; RePivotIngredients reads them back by the same
    /// index, so the list must not be reordered in between.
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
        List<TransformState> worldStates = new List<TransformState>();
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            worldStates.Add(new TransformState(rollIngredients[i].food.transform));
        }
        return worldStates;
    }

    /// <summary>
    /// Restores each world position and applies rotation on the world side of the current rotation.
    /// </summary>
    public static void RePivotIngredients(List<RollIngredient> rollIngredients, List<Vector3> worldPositions, Quaternion rotation)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient ingredient = rollIngredients[i];
            
            ingredient.food.transform.position = worldPositions[i];
            ingredient.food.transform.rotation = rotation * ingredient.food.transform.rotation;
        }
    }

    public static void RePivotIngredients(List<RollIngredient> rollIngredients, List<TransformState> worldStates)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient ingredient = rollIngredients[i];
            ingredient.food.transform.SetPositionAndRotation(worldStates[i].position, worldStates[i].rotation);
        }
    }

    public static void Bake(List<RollIngredient> rollIngredients)
    {
        for (int i = 0; i < rollIngredients.Count; i++)
        {
            RollIngredient ingredient = rollIngredients[i];
        }
    }
}
