/*
 * Drives a cylinder-style roll of a mesh along a flat surface. RollStart fixes the start point,
 * the roll direction and two start planes. RollTouchUpdate then follows the user's drag;
 * RollCompletingUpdate or RollRollbackUpdate advance the roll on their own until it reaches the
 * end distance or passes back behind the start. Each step runs Roll, which rebuilds the rolling
 * plane, has the mesh and ingredient sub-components deform their targets, and moves rollingRoot.
 * Bake applies the final shape and re-pivots the root, and Reset zeroes the rolling state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class CylinderRollShape : CylinderRollShapeData, IRollShape
{
    /// <summary>
    /// Base roll length in root-local units, scaled by CalculateRollingCompleteDistance;
    /// RollCompletingUpdate also uses it as its speed, 1 unit per second.
    /// </summary>
    private const float ROLL_COMPLETE_DISTANCE = 1f;
    private const float AUTO_ROLL_SPEED = 1f;
    private const float AUTO_ROLLBACK_SPEED = 2f;
    /// <summary>
    /// Copied into rollingLocalCircumference on every RollStart, so edits take effect on the next
    /// roll.
    /// </summary>
    public float rollingCircumference = 0.9f;
    #region Constructor
    public CylinderRollShape()
    {
    }

    #endregion



    #region IRollShape Implementing
    #region Init

    public void Init()
    {
    }

    #endregion

    /// <summary>
    /// Lengthens the roll when the direction is off the candidate axes. The angle from
    /// FindClosestVector is multiplied by Deg2Rad, so it is taken as degrees. At 0° the factor is
    /// 1/1 + 0 = 1, giving 1 unit. At 45° it is 1.414 + 0.707 × (1 − 1) ≈ 1.414.
    /// </summary>
    private float CalculateRollingCompleteDistance()
    {
        float angleDifference;
        Vector3 closestAxis = rollingLocalDirection.FindClosestVector(out angleDifference, Vector3.forward, Vector3.down, Vector3.right, Vector3.left);
        angleDifference *= Mathf.Deg2Rad;
        float factor = 1 / Mathf.Cos(angleDifference) + Mathf.Sin(angleDifference) * (1 - Mathf.Tan(angleDifference));
        return CylinderRollShape.ROLL_COMPLETE_DISTANCE * factor;
    }

    private Vector3 CalculateEndPos()
    {
        // Projects the current rolling position onto the start plane, so the end point always lies
        // one complete distance past the start plane along the direction.
        Vector3 startPosProjection = startLocalPlane.ClosestPointOnPlane(rollingLocalPos);
        return startPosProjection + rollingLocalDirection * CalculateRollingCompleteDistance();
    }

    public float GetCompletionRate(RollingDataContainer rollingData)
    {
        float completionDistance = CalculateRollingCompleteDistance();
        // The signed distance of rollingLocalPos from the start plane, over the complete distance.
        // Clamp01 maps positions behind the plane to 0 and positions past the end to 1.
        return Mathf.Clamp01(GetRollDistance() / completionDistance);
    }

    public float GetCompletionRate(RollingDataContainer rollingData, Vector3 localRollPos)
    {
        float completionDistance = CalculateRollingCompleteDistance();
        // Same ratio as above, but measured for the given position instead of the current rolling
        // position.
        return Mathf.Clamp01(GetDistanceToStart(localRollPos) / completionDistance);
    }

    public Vector3 GetEndPos(RollingDataContainer rollingData, Vector3 localPos)
    {
        return CalculateEndPos();
    }

    public void RollStart(RollingDataContainer rollingData, List<RollIngredient> ingredients,
        List<RollingPressurePoint> pressurePoints, Vector3 localRollPos)
    {
        rollingLocalCircumference = rollingCircumference;
        rollingLocalPos = localRollPos;
        // The direction points from the touch toward the local origin. If the touch is at the
        // origin, normalized yields zero, so the direction and axis are zero too.
        rollingLocalDirection = rollingLocalTargetDirection = -localRollPos.normalized;
        // The rolling axis lies in the surface, perpendicular to both the surface normal and the
        // roll direction.
        rollingLocalAxis = Vector3.Cross(rollingData.surfaceLocalPlane.normal, rollingLocalDirection);
        startRollLocalPos = localRollPos;
        startRollPoint = localRollPos;
        startLocalPlane.SetNormalAndPosition(rollingLocalDirection, Vector3Extensions.FindClosestPoint(startRollPoint, rollingData.rollerCorners));
        origStartLocalPlane.SetNormalAndPosition(rollingLocalDirection, Vector3Extensions.FindClosestPoint(startRollPoint, rollingData.rollerCorners));
    }

    public void RollTouchUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients,
        List<RollingPressurePoint> pressurePoints, Vector3 localRollPos)
    {
        Vector3 startDirection = -startRollPoint.normalized;
        Vector3 temporaryRollDirection = (localRollPos - startRollLocalPos).normalized;
        float angleFromStart = Vector3.Angle(startDirection, temporaryRollDirection);
        // A drag more than 60° away from the initial direction is ignored, and the last accepted
        // target is kept.
        if (angleFromStart <= 60f)
        {
            rollingLocalTargetDirection = temporaryRollDirection;
        }
        float distanceToStart = origStartLocalPlane.GetDistanceToPoint(localRollPos);
        // A curve maps how far the drag has gone past the original start plane to a blend factor.
        // The roll therefore only turns toward the drag direction as the drag lengthens.
        float distanceLerp =
            RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rollDistanceToDirection.Evaluate(distanceToStart);
        rollingLocalDirection = Vector3.Lerp(startDirection, rollingLocalTargetDirection, distanceLerp);
        rollingLocalAxis = Vector3.Cross(rollingData.surfaceLocalPlane.normal, rollingLocalDirection);
        UppdatePressurePoints(rollingData, pressurePoints);
        rollingLocalPos = localRollPos;
        startLocalPlane.normal = rollingLocalDirection;
        Roll(rollingData, ingredients, pressurePoints);
    }

    public bool RollCompletingUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients,
        List<RollingPressurePoint> pressurePoints, float deltaTime)
    {
        // Moves forward at 1 unit per second. Returns true once the clamped completion rate
        // reaches 1.
        rollingLocalPos += rollingLocalDirection * deltaTime * ROLL_COMPLETE_DISTANCE;
        UppdatePressurePoints(rollingData, pressurePoints);
        Roll(rollingData, ingredients, pressurePoints);

        return GetCompletionRate(rollingData) >= 1f;
    }


    public bool RollRollbackUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients,
        List<RollingPressurePoint> pressurePoints, float deltaTime)
    {
        // Moves back at 2 units per second, twice the completing speed.
        rollingLocalPos -= rollingLocalDirection * deltaTime * AUTO_ROLLBACK_SPEED;
        UppdatePressurePoints(rollingData, pressurePoints);
        Roll(rollingData, ingredients, pressurePoints);
        
        // A point one unit back from the start point against the start plane's normal marks the
        // back side. Rollback finishes once rollingLocalPos is on that same side of the plane.
        Vector3 orPos = startRollPoint - startLocalPlane.normal;
        return startLocalPlane.SameSide(orPos, rollingLocalPos);
    }

    private bool Roll(RollingDataContainer rollingData, List<RollIngredient> ingredients,
        List<RollingPressurePoint> pressurePoints)
    {
        // The rolling plane passes through the current position and faces the roll direction.
        // behindRollingPlane is one unit behind it.
        rollingLocalPlane.SetNormalAndPosition(rollingLocalDirection, rollingLocalPos);
        behindRollingPlane = rollingLocalPos - rollingLocalDirection;
        var rollingBuldges = GetBuldges(ingredients);
        // Centre of the cylinder: the origin projected onto the rolling plane, raised by the
        // radius along Vector3.up.
        centerLocalPos = rollingLocalPlane.ClosestPointOnPlane(Vector3.zero) + Vector3.up * rollingLocalRadius;
        // Live pass: pressure points are passed, the pivot offset is zero and the flag is false;
        // Bake passes null, a real offset and true.
        RollingCylinderMeshSubComponent.RollMeshes(rollingData, this, rollingBuldges, pressurePoints, Vector3.zero,
            false);
        RollingCylinderIngredientsSubComponent.RollIngredients(rollingData, this, ingredients, pressurePoints);

        // Offsets the root from its original position by the curve-scaled end delta, converted by
        // rollingRoot's transform.
        Vector3 endDelta = GetRollingEndDelta(rollingData);
        Vector3 worldEnd = rollingData.origPosRot.position + rollingData.rollingRoot.TransformVector(endDelta);
        rollingData.rollingRoot.position = worldEnd;
        return true;
    }

    /// <summary>
    /// Runs one final mesh and ingredient pass without pressure points, then re-pivots. The return
    /// value is the surface normal times the radius as a world-space vector, not a position.
    /// </summary>
    public Vector3 Bake(RollingDataContainer rollingData, List<RollIngredient> ingredients)
    {
        Vector3 pivotOffset = CalculatePivotOffset();
        Vector3 worldCenter = rollingData.rollingRoot.TransformVector(rollingData.surfaceLocalPlane.normal
            * rollingLocalRadius);

        List<RollingBuldge> rollingBuldges = GetBuldges(ingredients);
        centerLocalPos = rollingLocalPlane.ClosestPointOnPlane(Vector3.zero) + Vector3.up * rollingLocalRadius;
        RollingCylinderMeshSubComponent.RollMeshes(rollingData, this, rollingBuldges, null, pivotOffset, true);
        RollingCylinderIngredientsSubComponent.RollIngredients(rollingData, this, ingredients, null);
        RePivot(rollingData, ingredients, pivotOffset);

        return worldCenter;
    }

    public void Reset(RollingDataContainer rollingData, List<RollIngredient> ingredients)
    {
        // Zeroes the rolling state after the ingredients are reset. origStartLocalPlane, the
        // target direction and centerLocalPos are left as they are, and RollStart sets them again.
        RollingCylinderIngredientsSubComponent.ResetIngredients(ingredients);
        ClearRolling();
    }

    #endregion

    private Vector3 CalculateStartPos(Vector3 localRollPoint, RollingDataContainer rollingData)
    {
        // Takes the world point and subtracts the world direction of the same local vector. The
        // result is clamped into rollBounds and returned in root-local space.
        Vector3 boundsPos = rollingData.rollingRoot.transform.TransformPoint(localRollPoint) -
                            rollingData.rollingRoot.TransformDirection(localRollPoint);
        Vector3 closestBoundsPos = rollingData.rollBounds.ClosestPoint(boundsPos);
        return rollingData.rollingRoot.InverseTransformPoint(closestBoundsPos);
    }

    private void ClearRolling()
    {
        startRollLocalPos = Vector3.zero;
        rollingLocalDirection = Vector3.zero;
        rollingLocalAxis = Vector3.zero;
        rollingLocalPos = Vector3.zero;
        behindRollingPlane = Vector3.zero;
        startRollPoint = Vector3.zero;
        rollingLocalPlane.SetNormalAndPosition(Vector3.zero, Vector3.zero);
        startLocalPlane.SetNormalAndPosition(Vector3.zero, Vector3.zero);
    }

    private Vector3 CalculatePivotOffset()
    {
        // Same formula as centerLocalPos in Roll, so Bake pivots around the current cylinder
        // centre.
        return rollingLocalPlane.ClosestPointOnPlane(Vector3.zero) + Vector3.up * rollingLocalRadius;
    }

    private Vector3 GetRollingEndDelta(RollingDataContainer rollingData)
    {
        // Projects the start-to-end vector onto the roll direction, so it points back against the
        // roll. A curve evaluated at the completion rate then sets how much of that back-offset
        // the root gets at each point of the roll.
        Vector3 delta = Vector3.Project(startRollLocalPos - CalculateEndPos(), rollingLocalDirection) *
                        RootBehaviour<Game>.Instance.animationCurveHub.rollTool
                            .rollingMovementCylinderCurve.Evaluate(GetCompletionRate(rollingData));
        return delta;
    }

    private void RePivot(RollingDataContainer rollingData, List<RollIngredient> ingredients, Vector3 localOffset)
    {
        // Ingredient world transforms are captured before the root moves and rotates, so
        // RePivotIngredients can restore them afterwards.
        var ingredientsWorldTransforms = RollingCylinderIngredientsSubComponent.GetIngredientsWorldPositionsAndRotation(ingredients);
        Vector3 rollingDelta = localOffset + GetRollingEndDelta(rollingData);
        Vector3 worldAxis = rollingData.rollingRoot.TransformDirection(rollingLocalPlane.normal);
        // The final forward is either the rolling-plane normal in world space or its negation, and
        // the rotation delta turns the current forward onto it.
        Vector3 endDirection = rollingData.rollingRoot.forward.FindClosestVector(worldAxis, -worldAxis);
        Quaternion endRotationDelta = Quaternion.FromToRotation(rollingData.rollingRoot.forward, endDirection);
        rollingData.rollingRoot.position = rollingData.origPosRot.position + rollingData.rollingRoot.TransformVector(rollingDelta);
        rollingData.rollingRoot.rotation = endRotationDelta * rollingData.origPosRot.rotation;
        Vector3 worldOffset = rollingData.rollingRoot.TransformVector(localOffset);
        Quaternion rotationInverse = Quaternion.Inverse(endRotationDelta);
        RollingCylinderIngredientsSubComponent.RePivotIngredients(ingredients, ingredientsWorldTransforms);
    }

    private float GetDistanceToStart(Vector3 localPos)
    {
        return startLocalPlane.GetDistanceToPoint(localPos);
    }

    private float GetRollDistance()
    {
        return startLocalPlane.GetDistanceToPoint(rollingLocalPos);
        
    }

    private List<RollingBuldge> GetBuldges(List<RollIngredient> ingredients)
    {
        // Returns a new empty list each call, so the mesh pass receives no bulges.
        return new List<RollingBuldge>();
    }

    private void UppdatePressurePoints(RollingDataContainer rollingData, List<RollingPressurePoint> pressurePoints)
    {
        // Only the first four pressure points are updated; any beyond that keep their old values.
        for (int i = 0; i < Mathf.Min(4, pressurePoints.Count); i++)
        {
            RollingPressurePoint pres = pressurePoints[i];
            Vector3 presWorld = rollingData.rollingRoot.TransformPoint(pres.localPressurePoint);
            // The pressure point is clamped into rollBounds in world space, then brought back to
            // root-local space and projected onto the rolling plane.
            Vector3 clothsestBoundsPoint = rollingData.rollingRoot.InverseTransformPoint(rollingData.rollBounds.ClosestPoint(presWorld));
            pres.closestPointOnRollPlane = rollingLocalPlane.ClosestPointOnPlane(clothsestBoundsPoint);
            pres.projectedPos = pres.closestPointOnRollPlane + rollingData.surfaceLocalPlane.normal *
                                rollingLocalRadius;
            Vector3 touchPointDelta = pres.localPressurePoint - pres.closestPointOnRollPlane;
            // Distance to the rolling plane over 0.5, clamped. For example 0.25 gives 0.5 and 0.5
            // or more gives 1.
            pres.pullMod = Mathf.Clamp01(touchPointDelta.magnitude / 0.5f);
            // The loop curve runs faster the further the point pulls: pullMod 0 gives a 0.8× rate,
            // 0.5 gives 1.4× and 1 gives 2×.
            pres.timeMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.pressureLoop
                .Evaluate(Time.time * Mathf.Lerp(0.8f,2f, pres.pullMod));
        }
    }

    /// <summary>
    /// Rays for the start, start point and current position, the direction (blue), the axis (green)
    /// and the end position (magenta).
    /// </summary>
    private void DebugDrawRays(RollingDataContainer rollingData)
    {
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(startRollLocalPos), Vector3.forward, Color.blue);
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(startRollPoint), Vector3.forward, Color.yellow);
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(rollingLocalPos), Vector3.forward, Color.red);
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(rollingLocalPos) + Vector3.forward * rollingLocalRadius,
            rollingData.rollingRoot.TransformVector(rollingLocalDirection), Color.blue);
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(rollingLocalPos) + Vector3.forward * rollingLocalRadius,
            rollingData.rollingRoot.TransformVector(rollingLocalAxis), Color.green);
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(CalculateEndPos()), Vector3.forward, Color.magenta);
    }
}
