/*
 * Rolls a shape around a cone center that sits on the surface plane, measuring progress as the
 * angle swept around the surface normal. RollStart must run first: it picks the roller corner
 * nearest the touch and its nearer neighbor, which fixes rollingDirection, the cone center and
 * startLocalPlane that every later call reads. Touch updates take the finger position only while
 * completion stays within 0..1. The auto-complete and rollback updates instead rotate the stored
 * position about the cone center each frame. Every update rebuilds direction, axis and rolling
 * plane, updates pressure points, passes this object to the mesh and ingredient sub-components,
 * and then moves the root.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ConeRollShape : ConeRollShapeData, IRollShape
{
    /// <summary>
    /// Roll angle, in degrees, that maps to a completion rate of 1; for example, a 45 degree roll
    /// gives 0.5.
    /// </summary>
    private const float COMPLETION_ANGLE = 90f;
    /// <summary>
    /// Degrees per second for auto-completion; starting from completion 0, the roll finishes after
    /// about one second of deltaTime.
    /// </summary>
    private const float AUTO_ROLL_ANGLE_SPEED = 90f;
    private const float AUTO_ROLLBACK_ANGLE_SPEED = (360f - 90f) * 1f;

    
    
    /// <summary>
    /// Mathf.Sign of the opening point's x, so +1 or -1 (+1 at zero); it is set in RePivot and
    /// stays 0 until RePivot has run.
    /// </summary>
    private float _coneOpeningDirection;
    /// <summary>
    /// Root-local position of the cone's opening, computed in RePivot after the root has been moved
    /// and rotated.
    /// </summary>
    private Vector3 _coneOpeningPoint;
    private Vector3 _coneClosingPoint;
    private float _coneOffset;

    public float GetConeOpeningSign()
    {
        return _coneOpeningDirection;
    }

    public float GetConeRotation()
    {
        var openingToClosing = _coneOpeningPoint - _coneClosingPoint;
        return GetConeOpeningSign() * -7f;
    }

    public float GetConeOffset()
    {
        return _coneOffset*0f;
    }

    public void Init()
    {

    }

    /// <summary>
    /// Angles of -90 degrees or less return -1, angles between -90 and 0 return 0, and positive
    /// angles are not capped. For example, -100 gives -1, -30 gives 0, 45 gives 0.5 and 120 gives
    /// about 1.33.
    /// </summary>
    public float GetCompletionRate(RollingDataContainer rollingData)
    {
        var rollAngle = GetRollAngle(rollingData);
        var completionRate = rollAngle / COMPLETION_ANGLE;
        return (completionRate > -1) ? Mathf.Max(0, rollAngle / COMPLETION_ANGLE) : -1;
    }

    /// <summary>
    /// Measures the angle toward a candidate local position rather than the stored rolling plane,
    /// so a touch can be tested before it is accepted.
    /// </summary>
    public float GetCompletionRate(RollingDataContainer rollingData, Vector3 localRollPos)
    {
        var rollAngle = GetRollAngle(rollingData, localRollPos);
        var completionRate = rollAngle / COMPLETION_ANGLE;
        return (completionRate > -1)? Mathf.Max(0, rollAngle / COMPLETION_ANGLE) : -1;
    }

    public Vector3 GetEndPos(RollingDataContainer rollingData, Vector3 localPos)
    {
        return CalculateEndPos(rollingData, localPos);
    }

    /// <summary>
    /// Fixes the roll's geometry for the whole gesture; the other update methods rely on the fields
    /// set here.
    /// </summary>
    public void RollStart(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, Vector3 localRollPos)
    {
        var surfacePointBelowRoller = rollingData.rollingRoot.position - (rollingData.rollingRoot.TransformDirection(-localRollPos).normalized * 1);
        Vector3 closestCorner;

        // Also writes the inherited rollingDirection, which later selects the sign of every angle
        // and cross product.
        var rollerCenterCorner = FindCenterCorner(localRollPos, rollingData.rollerCorners, out closestCorner, out rollingDirection);
        // Drops the corner's component along the surface normal, because ProjectOnPlane projects
        // through the origin.
        var onSurfaceRollerSideCorner = Vector3.ProjectOnPlane(rollerCenterCorner, rollingData.surfaceLocalPlane.normal);



        // Pushes the cone center outward from the origin along the corner direction; for example,
        // a corner at (1,0,0) with centerDistanceFromCorners 0.5 gives (1.5,0,0).
        coneCenterLocalPos = onSurfaceRollerSideCorner + (onSurfaceRollerSideCorner.normalized * centerDistanceFromCorners);//cone center is projected onto roll surface from the center corner
        // Cached in world space so that GetRollingEndDeltaPosition can hold the cone center still
        // while the root rotates.
        coneCenterWorldPos = rollingData.rollingRoot.TransformPoint(coneCenterLocalPos); ;

        rollingLocalPos = localRollPos;

        // Points from the midpoint of the two chosen corners back toward the origin; as the start
        // plane's normal, it is the zero-angle reference for GetRollAngle.
        var rollSidewaysDirection = -Vector3.Lerp(closestCorner, rollerCenterCorner, 0.5f);

        startLocalPlane.SetNormalAndPosition(rollSidewaysDirection, coneCenterLocalPos);

        rollingLocalDirection = CalculateRollingDirection(rollingData);
        // The start axis is kept separately, while rollingLocalAxis is recomputed on every Roll.
        startRollingLocalAxis = rollingLocalAxis = CalculateRollingAxis(rollingData);

        rollingLocalUp = Vector3.Cross(rollingLocalDirection, rollingLocalAxis);
    }
    public void RollTouchUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, Vector3 localRollPos)
    {
        // Pressure points are projected using the rolling plane from the previous frame, before
        // any new touch is accepted.
        UppdatePressurePoints(rollingData, pressurePoints);

        var completionRate = GetCompletionRate(rollingData, localRollPos);

        // Touches outside 0..1 are ignored, so the previous rolling position stays and Roll
        // reapplies it.
        if (completionRate <= 1f && completionRate >= 0f)
        {
            rollingLocalPos = localRollPos;
            rollingLocalMaxPos = localRollPos;
            var Q1 = CalculateEndPos(rollingData, Vector3.zero);
            var Q2 = SphericalProjectionToPlane(startLocalPlane, rollingData.surfaceLocalPlane.normal, coneCenterLocalPos, Vector3.zero);
        }
        // Runs even when the touch was rejected, so the mesh and root still follow the current
        // pressure points.
        Roll(rollingData, ingredients, pressurePoints);
    }

    public bool RollCompletingUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, float deltaTime)
    {
        // At a deltaTime of 0.02, each call advances 1.8 degrees, which is 0.02 of completion.
        MoveRollingPos(rollingData, AUTO_ROLL_ANGLE_SPEED * deltaTime);
        UppdatePressurePoints(rollingData, pressurePoints);
        Roll(rollingData, ingredients, pressurePoints);
        // Returns true once completion reaches 1.
        return GetCompletionRate(rollingData) >= 1f;
    }

    public bool RollRollbackUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, float deltaTime)
    {
        // Moves the opposite way at 270 degrees per second; at a deltaTime of 0.02 that is -5.4
        // degrees per call.
        MoveRollingPos(rollingData, -(360 - AUTO_ROLL_ANGLE_SPEED) * deltaTime);
        UppdatePressurePoints(rollingData, pressurePoints);
        Roll(rollingData, ingredients, pressurePoints);
        // Returns true once the roll angle is back to zero or below.
        return GetCompletionRate(rollingData) <= 0f;
    }

    /// <summary>
    /// The order matters here: direction comes from the position, the axis from the direction, and
    /// up and the plane from both. The sub-components read these fields through this object before
    /// the root is moved.
    /// </summary>
    private bool Roll(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints)
    {
        rollingLocalDirection = CalculateRollingDirection(rollingData);
        rollingLocalAxis = rollingLocalAxis = CalculateRollingAxis(rollingData);
        rollingLocalUp= Vector3.Cross(rollingLocalDirection, rollingLocalAxis);
        rollingLocalPlane.SetNormalAndPosition(rollingLocalDirection, rollingLocalPos);

        // A point 5 units behind the rolling position, against the rolling direction.
        behindRollingPlane = rollingLocalPos - (rollingLocalDirection * 5f);


        var buldges = GetBuldges(ingredients);

        // Uses the origin's distance from the cone center as a radius and places centerLocalPos at
        // that distance from the center along the rolling plane.
        centerLocalPos = SphericalProjectionToPlane(rollingLocalPlane, rollingData.surfaceLocalPlane.normal, coneCenterLocalPos, Vector3.zero);

        RollingConeMeshSubComponent.RollMeshes(rollingData, this, null, pressurePoints, Vector3.zero, false);
        RollingConeIngredientsSubComponent.RollIngredients(rollingData, this, ingredients, pressurePoints);

        // Built on the original rotation rather than the current one, so rotation does not build
        // up from frame to frame.
        var deltaRotation = GetRollingEndDeltaRotation(rollingData) * rollingData.origPosRot.rotation;

        // Adds the correction that brings the cone center back to its cached world position.
        var deltaPosition = rollingData.rollingRoot.position + GetRollingEndDeltaPosition(rollingData);

        rollingData.rollingRoot.SetPositionAndRotation(deltaPosition, deltaRotation);
        return true;
    }


    /// <summary>
    /// Returns the surface offset in world space; the root itself is moved by RePivot.
    /// </summary>
    public Vector3 Bake(RollingDataContainer rollingData, List<RollIngredient> ingredients)
    {
        var localOffset = CalculatePivotOffset(rollingData, out var surfaceOffset);
        var worldSurfaceOffset = rollingData.rollingRoot.TransformVector(surfaceOffset);
        var buldges = GetBuldges(ingredients);

        // The final mesh pass takes the pivot offset and no pressure points.
        RollingConeMeshSubComponent.RollMeshes(rollingData, this, null, null, localOffset, true);
        RollingConeIngredientsSubComponent.RollIngredients(rollingData, this, ingredients, null);
        // Runs after the meshes and ingredients are rolled, so their results are kept while the
        // root is moved under them.
        RePivot(rollingData, ingredients, localOffset);
        return worldSurfaceOffset;
    }

    public void Reset(RollingDataContainer rollingData, List<RollIngredient> ingredients)
    {
        RollingConeIngredientsSubComponent.ResetIngredients( ingredients);
        ClearRolling();
    }

    /// <summary>
    /// Rotates the rolling position about the cone center around the surface normal;
    /// counterclockwise rolls negate the angle, so a positive input always moves the roll forward.
    /// </summary>
    private void MoveRollingPos(RollingDataContainer rollingData, float angle)
    {

        angle *= rollingDirection == RollingDirection.CouterClockwise ? -1 : 1;

        var localPlaneNormal = rollingData.surfaceLocalPlane.normal;
        var rot = Quaternion.AngleAxis(angle, localPlaneNormal);

        rollingLocalPos = rot * ((rollingLocalPos - coneCenterLocalPos)) + coneCenterLocalPos;
    }

    private Vector3 CalculateRollingDirection(RollingDataContainer rollingData)
    {
        // The tangent of the circle around the cone center at the rolling position, flipped for
        // counterclockwise rolls.
        var rotDirection = Vector3.Cross(rollingData.surfaceLocalPlane.normal, rollingLocalPos - coneCenterLocalPos).normalized * (rollingDirection == RollingDirection.CouterClockwise ? -1 : 1);

        return rotDirection;
    }

    private Vector3 CalculateRollingAxis(RollingDataContainer rollingData)
    {
        // The in-plane perpendicular plus normal times radiusGrowth, left unnormalized after the
        // addition, so the axis tilts up as the cone widens; a radiusGrowth of 0 gives a unit axis
        // in the plane.
        var localRollAxis = Vector3.Cross(rollingData.surfaceLocalPlane.normal, rollingLocalDirection).normalized * (rollingDirection == RollingDirection.CouterClockwise ? 1 : -1) + (rollingData.surfaceLocalPlane.normal * radiusGrowth);
        return localRollAxis;
    }

    /// <summary>
    /// Treats corners as a closed loop and needs at least one corner. The strict comparison keeps
    /// the first of several equally near corners. For example, with four corners and corner 0
    /// nearest, it compares corners 3 and 1; a tie picks 3 and a clockwise roll.
    /// </summary>
    private Vector3 FindCenterCorner(Vector3 point, Vector3[] corners, out Vector3 closestCorner, out RollingDirection rollingDirection)
    {
        closestCorner = corners[0];
        var closest = Vector3.Distance(point, corners[0]);
        var closestIndex = 0;
        for (int index = 1; index < corners.Length; index++)
        {
            var newClosest = Vector3.Distance(point, corners[index]);
            if (newClosest < closest)
            {
                closest = newClosest;
                closestCorner = corners[index];
                closestIndex = index;
            }
        }
        // Adding Length before stepping keeps the index non-negative, so index 0 wraps to
        // Length-1.
        var lowerCorner = ((closestIndex + corners.Length) - 1) % corners.Length;
        var upperCorner = ((closestIndex + corners.Length) + 1) % corners.Length;
        if (Vector3.Distance(point, corners[lowerCorner]) <= Vector3.Distance(point, corners[upperCorner]))
        {
            rollingDirection = RollingDirection.Clockwise;
            return corners[lowerCorner];
        }
        else
        {
            rollingDirection = RollingDirection.CouterClockwise;

            return corners[upperCorner];
        }


    }

    /// <summary>
    /// Setting rollingDirection to None makes each counterclockwise sign test fall back to its
    /// non-counterclockwise branch.
    /// </summary>
    private void ClearRolling()
    {
        coneCenterLocalPos = Vector3.zero;
        rollingLocalDirection = Vector3.zero;
        rollingLocalAxis = Vector3.zero;

        rollingLocalPos = Vector3.zero;
        behindRollingPlane = Vector3.zero;

        startLocalPlane.SetNormalAndPosition(Vector3.zero, Vector3.zero);
        rollingLocalPlane.SetNormalAndPosition(Vector3.zero, Vector3.zero);
        
        rollingDirection = RollingDirection.None;
    }

    /// <summary>
    /// Gives the same local offset that Bake applies, without the surface offset.
    /// </summary>
    public Vector3 GetHidePivot(RollingDataContainer rollingData)
    {
        var result = CalculatePivotOffset(rollingData, out var surfaceOffset);
        return result;
    }

    /// <summary>
    /// The reference point is the root-local origin. The cone center is moved onto the origin's
    /// level, the vector to the origin is projected onto the rolling plane, and the result is
    /// rescaled to its full length. Height is added as initRadius plus distance times radiusGrowth;
    /// for example, 0.1 + 1 × 0.2 = 0.3.
    /// </summary>
    private Vector3 CalculatePivotOffset(RollingDataContainer rollingData, out Vector3 surfaceOffset)
    {
        var localWithBowOffsetRoot = Vector3.zero; //start roll position(the one projected on the surface)
        var rawRollingAxis = Vector3.ProjectOnPlane(rollingLocalAxis, rollingData.surfaceLocalPlane.normal);

        var surfaceDistance = rollingData.surfaceLocalPlane.GetDistanceToPoint(localWithBowOffsetRoot);
        var surfaceProjectedRollCenter = coneCenterLocalPos + rollingData.surfaceLocalPlane.normal * surfaceDistance;

        var surfaceProjectedRollCenterToRollOffsetRoot = localWithBowOffsetRoot - surfaceProjectedRollCenter;

        var distanceFromSurfaceCenter = surfaceProjectedRollCenterToRollOffsetRoot.magnitude;

        var surfaceProjectedRollCenterToRollOffsetRootOnSurface = Vector3.ProjectOnPlane(surfaceProjectedRollCenterToRollOffsetRoot, rollingData.surfaceLocalPlane.normal);

        // The sign of the dot product with the flattened axis decides which side of the cone
        // center the offset falls on.
        var surfaceProjection = Vector3.ProjectOnPlane(surfaceProjectedRollCenterToRollOffsetRoot, rollingLocalPlane.normal).normalized * distanceFromSurfaceCenter * Mathf.Sign(Vector3.Dot(surfaceProjectedRollCenterToRollOffsetRootOnSurface, rawRollingAxis));
        var curvedOffset = surfaceProjectedRollCenter + surfaceProjection;

        var radius = initRadius + (distanceFromSurfaceCenter * radiusGrowth);
        surfaceOffset = rollingData.surfaceLocalPlane.normal * radius;
        var localOffset = curvedOffset + surfaceOffset;
        return localOffset;
    }

    /// <summary>
    /// Records the ingredients' world poses, moves and rotates the root, restores the ingredients
    /// to those poses, and then derives the cone's opening data from the new root.
    /// </summary>
    private void RePivot(RollingDataContainer rollingData, List<RollIngredient> ingredients, Vector3 localOffset)
    {


        var initialIngredientPositions = RollingCylinderIngredientsSubComponent.GetIngredientsWorldPositionsAndRotation(ingredients);

            var worldOffset = rollingData.rollingRoot.TransformVector(localOffset);

        var fromvec = rollingData.rollingRoot.TransformDirection(rollingLocalPlane.normal);
        var tovec = ((rollingDirection == RollingDirection.CouterClockwise ? 1 : -1) * fromvec);
        // Turns the root's forward onto the rolling plane normal, reversed for clockwise rolls.
        var wointent = Quaternion.FromToRotation(rollingData.rollingRoot.forward, tovec);

        var ang = Vector3.Angle(rollingData.rollingRoot.forward, tovec);

        // Vector3.Angle never exceeds 180, so this branch runs only for exactly opposite vectors
        // and adds an extra 180 degree yaw.
        if (ang >= 180)
        {
            wointent = Quaternion.Euler(0, 180, 0) * wointent;
        }

        rollingData.rollingRoot.position = rollingData.rollingRoot.position + worldOffset;
        // Pre-multiplying applies the turn in world space.
        rollingData.rollingRoot.rotation = wointent * rollingData.rollingRoot.rotation;

        //ingredients
        RollingConeIngredientsSubComponent.RePivotIngredients(ingredients, initialIngredientPositions);

        // Maps the cone center through the root's original pose and then raises z by initRadius.
        var rootInLocal = Matrix4x4.TRS(rollingData.origPosRot.position, rollingData.origPosRot.rotation, Vector3.one);
        var localStartCenter = rootInLocal.MultiplyPoint3x4(coneCenterLocalPos);
        localStartCenter.z += initRadius;

        _coneOpeningPoint = rollingData.rollingRoot.InverseTransformPoint(localStartCenter);
        var worldStartCenter = localStartCenter + rollingData.rollingRoot.TransformVector(rollingLocalAxis);
        _coneClosingPoint = rollingData.rollingRoot.InverseTransformPoint(worldStartCenter);
        _coneOpeningDirection = Mathf.Sign(_coneOpeningPoint.x);
        _coneOffset = -initRadius;
        _coneClosingPoint = localStartCenter;

    }

    /// <summary>
    /// Signed angle around the surface normal from the start normal to the rolling normal; it is
    /// negated for counterclockwise rolls so that forward is positive.
    /// </summary>
    private float GetRollAngle(RollingDataContainer rollingData)
    {
        var completionAngle = Vector3.SignedAngle(startLocalPlane.normal, rollingLocalPlane.normal, rollingData.surfaceLocalPlane.normal);

        completionAngle *= rollingDirection == RollingDirection.CouterClockwise ? -1 : 1;

        if (completionAngle < -180)
        {
            completionAngle = 360 - completionAngle;
        }

        return completionAngle;
    }
    private float GetRollAngle(RollingDataContainer rollingData, Vector3 localPos)
    {
        // Same rolling direction formula as CalculateRollingDirection, applied to a candidate
        // position.
        var rotDirection = Vector3.Cross(rollingData.surfaceLocalPlane.normal, localPos - coneCenterLocalPos).normalized * (rollingDirection == RollingDirection.CouterClockwise ? -1 : 1);
        var completionAngle = Vector3.SignedAngle(startLocalPlane.normal, rotDirection, rollingData.surfaceLocalPlane.normal);

        completionAngle *= rollingDirection == RollingDirection.CouterClockwise ? -1 : 1;

        if (completionAngle < -180)
        {
            completionAngle = 360 - completionAngle;
        }

        return completionAngle;
    }

    /// <summary>
    /// Same rotation as MoveRollingPos, returned for any position instead of stored.
    /// </summary>
    private Vector3 RotatatePos(RollingDataContainer rollingData, Vector3 pos, float angle)
    {
        var angTarget = angle * (rollingDirection == RollingDirection.CouterClockwise ? -1 : 1);

        return Quaternion.AngleAxis(angTarget, rollingData.surfaceLocalPlane.normal) * (pos - coneCenterLocalPos) + coneCenterLocalPos;
    }

    /// <summary>
    /// Only the plane's normal is used. The result lies at the position's radial distance from the
    /// center, along the cross product of axis and normal; for example, center (1,0,0), an upward
    /// axis and the origin give a radius of 1.
    /// </summary>
    private Vector3 SphericalProjectionToPlane(Plane plane, Vector3 axis, Vector3 center, Vector3 pos)
    {
        var circlePlane = new Plane(axis, center);
        var closestPointOnCirclePlane = circlePlane.ClosestPointOnPlane(pos);
        var plugDistance = Vector3.Distance(center, closestPointOnCirclePlane);

        var ort = Vector3.Cross(axis, plane.normal).normalized;

        var projectedOnPlaneInRadius = center + (ort * (plugDistance * (rollingDirection == RollingDirection.CouterClockwise ? 1 : -1)));

        return projectedOnPlaneInRadius;
    }

    /// <summary>
    /// Puts the point on the start plane and then turns it 90 degrees, which is where it lands at
    /// completion 1.
    /// </summary>
    private Vector3 CalculateEndPos(RollingDataContainer rollingData, Vector3 localPos)
    {
        var projectedOnPlaneInRadius = SphericalProjectionToPlane(startLocalPlane, rollingData.surfaceLocalPlane.normal, coneCenterLocalPos, localPos);

        return RotatatePos(rollingData, projectedOnPlaneInRadius, 90);
    }

    private List<RollingBuldge> GetBuldges(List<RollIngredient> ingredients)
    {
        return new List<RollingBuldge>();
    }

    /// <summary>
    /// Handles at most the first four points. Each is clamped to the roll bounds in world space,
    /// brought back to local space, dropped onto the rolling plane, and lifted by the grown radius.
    /// </summary>
    private void UppdatePressurePoints(RollingDataContainer rollingData, List<RollingPressurePoint> pressurePoints)
    {
        for (int i = 0; i < Mathf.Min(4, pressurePoints.Count); i++)
        {
            var point = pressurePoints[i];

            var localPressureWorldPos = rollingData.rollingRoot.TransformPoint(point.localPressurePoint);
            var localPressurePoint = rollingData.rollingRoot.InverseTransformPoint(rollingData.rollBounds.ClosestPoint(localPressureWorldPos));
            point.closestPointOnRollPlane = rollingLocalPlane.ClosestPointOnPlane(localPressurePoint);

            var surfaceRadiusDistance = Vector3.Distance(coneCenterLocalPos, point.closestPointOnRollPlane);
            var progressedRadius = initRadius + (surfaceRadiusDistance * radiusGrowth);

            point.projectedPos = point.closestPointOnRollPlane + (rollingData.surfaceLocalPlane.normal * progressedRadius);

            var diff = point.localPressurePoint - point.closestPointOnRollPlane;
            // A distance of 0.25 from the plane gives 0.5; 0.5 or more saturates at 1.
            point.pullMod = Mathf.Clamp01(diff.magnitude / 0.5f);
            // A stronger pull speeds the pressure loop from 0.8x up to 2x time.
            point.timeMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.pressureLoop.Evaluate(Time.time * Mathf.Lerp(0.8f, 2f, point.pullMod));
        }
    }

    private Quaternion GetRollingEndDeltaRotation(RollingDataContainer rollingData)
    {
        // Clockwise rolls negate the angle. The axis is the world surface plane's normal, unlike
        // the local normal used elsewhere.
        var angleAdjust = GetRollAngle(rollingData) * (rollingDirection == RollingDirection.Clockwise ? -1 : 1);
        var rotationAxis = Quaternion.AngleAxis(angleAdjust, rollingData.surfacePlane.normal);


        // The curve, sampled at the completion rate, eases the amount of the full rotation that is
        // applied.
        var endRotation = Quaternion.Lerp(Quaternion.identity, rotationAxis, RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rollingMovementConeCurve.Evaluate(GetCompletionRate(rollingData)));

        return endRotation;
    }

    /// <summary>
    /// The world displacement that returns the cone center to where RollStart cached it.
    /// </summary>
    private Vector3 GetRollingEndDeltaPosition(RollingDataContainer rollingData)
    {
        var localCone = rollingData.rollingRoot.TransformPoint(coneCenterLocalPos);
        var deltaPRootLocal = coneCenterWorldPos - localCone;
        return deltaPRootLocal;
    }

    private void DebugDrawRays(RollingDataContainer rollingData)
    {
        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(coneCenterLocalPos), Vector3.forward, Color.yellow);

        Debug.DrawRay(rollingData.rollingRoot.TransformPoint(coneCenterLocalPos) + (Vector3.forward * .1f), rollingData.rollingRoot.TransformVector(startLocalPlane.normal), Color.blue);
    }
}
