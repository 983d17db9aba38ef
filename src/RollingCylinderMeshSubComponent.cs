/*
 * Deforms roll meshes so that vertices past the roll plane wind around a cylinder, with pinches
 * and squeezes from pressure points and a click-finish squash. RollMeshes first builds two scale
 * matrices: one about the strongest of the first four pressure points, and one about the cylinder
 * center. It then rewrites each mesh's vertices and normals from its stored original values, so
 * repeated calls do not compound. With bake set, vertices are also rotated and carry the filter's
 * scale, and the filter transform is reset.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RollingCylinderMeshSubComponent 
{
    /// <summary>
    /// Only the first four pressure points are read, in both loops.
    /// </summary>
    private const int MAX_PINCH_RECORDS = 4;
    private const float PRESSURE_POINT_RADIUS = 0.2f;
    private const float MAX_PINCH_WORLD_UNIT = 0.2f;

    /// <summary>
    /// Applied in the rolling frame: x, across the rolling direction, is stretched 10%, while y
    /// along the normal and z along the rolling direction shrink 5%.
    /// </summary>
    public static Vector3 SQUEEZE_SCALE = new Vector3(1.1f, 0.95f, 0.95f);

    public static void RollMeshes(RollingDataContainer rollingData, 
        CylinderRollShapeData cylinderRolldata, 
        List<RollingBuldge> buldges, 
        List<RollingPressurePoint> pressurePoints, 
        Vector3 offset, bool bake = false)
    {
        Vector3 dirAxis = rollingData.rollingRoot.TransformDirection(cylinderRolldata.rollingLocalPlane.normal);
        Vector3 dirVector = Vector3Extensions.FindClosestVector(dirAxis, new Vector3[] { rollingData.rollingRoot.forward, -rollingData.rollingRoot.forward });
        Vector3 normalVector = rollingData.surfaceLocalPlane.ClosestPointOnPlane(Vector3.zero) - rollingData.surfaceLocalPlane.normal;

        // Frame with z along the rolling direction and y along the surface normal; both squeeze
        // matrices scale in this frame.
        Quaternion localDirectionRot = Quaternion.LookRotation(cylinderRolldata.rollingLocalDirection, rollingData.surfaceLocalPlane.normal);


        Matrix4x4 mainPressurePointMat = Matrix4x4.identity;
        float mainpressure = float.MinValue;
        bool foundMainPressurePoint = false;
        if (pressurePoints != null)
        {
            for (int i = 0; i < Mathf.Min(MAX_PINCH_RECORDS, pressurePoints.Count); i++)
            {
                RollingPressurePoint pressurePoint = pressurePoints[i];

                Vector3 localPullScaleVec = Vector3.LerpUnclamped(Vector3.one, SQUEEZE_SCALE, pressurePoint.pullMod * pressurePoint.timeMod);
                Vector3 combinedScaleVec = Vector3.Scale(SQUEEZE_SCALE, localPullScaleVec);
                // Example: pullMod × timeMod of 1 and pressure 1 give (1.21, 0.9025, 0.9025),
                // while pressure 0 gives no change; the lerp is unclamped, so values past 1
                // exaggerate the effect.
                Vector3 uniqueScalePressureVec = Vector3.LerpUnclamped(Vector3.one, combinedScaleVec, pressurePoint.pressure);

                Matrix4x4 localScaleMat = Matrix4x4.TRS(pressurePoint.projectedPos, localDirectionRot, uniqueScalePressureVec);
                Matrix4x4 localRotMat = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localDirectionRot), Vector3.one) * Matrix4x4.Translate(-pressurePoint.projectedPos);

                // T·R·S·R⁻¹·T⁻¹ scales about projectedPos along the frame's axes with no net
                // rotation.
                Matrix4x4 pressurePointMat = localScaleMat * localRotMat;

                // The comparison is strict, so the first of equal pressures wins; the MinValue
                // start means the first point is always taken.
                if (pressurePoint.pressure > mainpressure)
                {
                    mainpressure = pressurePoint.pressure;
                    mainPressurePointMat = pressurePointMat;
                    foundMainPressurePoint = true;
                }
            }
        }

        Vector3 localScaleVec = Vector3.Lerp(Vector3.one, SQUEEZE_SCALE, RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rollClickFinnishedScaleCurve.Evaluate(rollingData.clickFinnishTime));

        // The curve angle turns the axes the center squash acts along; the rotation is undone in
        // localCenterRotMat, so the mesh itself does not spin.
        Quaternion localSpinVec = Quaternion.AngleAxis(RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rollClickFinnishedRotationCurve.Evaluate(rollingData.clickFinnishTime), rollingData.surfaceLocalPlane.normal) * localDirectionRot;

        Matrix4x4 localCenterScaleMat = Matrix4x4.TRS(cylinderRolldata.centerLocalPos, localSpinVec, localScaleVec);
        Matrix4x4 localCenterRotMat = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localSpinVec), Vector3.one) * Matrix4x4.Translate(-cylinderRolldata.centerLocalPos);

        Matrix4x4 centerPressureMat = localCenterScaleMat * localCenterRotMat;

        for (int i = 0; i < rollingData.meshFilters.Length; i++)
        {
            MeshFilter filter = rollingData.meshFilters[i];
            Mesh mesh = rollingData.meshes[i];
            MeshValues meshValues = rollingData.meshesOrigValues[i];

            // These buffers are overwritten on every call from meshValues.vertices and normals,
            // which this method only reads.
            Vector3[] newVertecies = meshValues.verteciesBuffer;
            Vector3[] newNormal = meshValues.normalsBuffer;

            //keeps delta between pivot point and mesh. since the pivot is not in the middle of the ingredients its mandatory to keep it there
            Vector3 offsetDelta = rollingData.rollingRoot.ConvertDirectionFrom(offset, filter.transform);

            Vector3 origPos = rollingData.meshesOrigPosRot[i].position;

            Vector3 worldScale = filter.transform.localScale;

            // Maps mesh-local vertices into rollingRoot's local space, where all plane tests run;
            // toLocal maps back.
            Matrix4x4 toWorld = rollingData.rollingRoot.worldToLocalMatrix * filter.transform.localToWorldMatrix;
            Matrix4x4 toLocal = filter.transform.worldToLocalMatrix * rollingData.rollingRoot.localToWorldMatrix;

            if (bake) 
            {
                // Baking maps back without the filter's scale, so the vertices keep it and the
                // scale can be set to one afterwards.
                toLocal = Matrix4x4.TRS(filter.transform.position, filter.transform.rotation, Vector3.one).inverse * rollingData.rollingRoot.localToWorldMatrix;
            }

            for (int hh = 0; hh < meshValues.vertices.Length; hh++)
            {
                Vector3 worldVertexPos = toWorld.MultiplyPoint3x4(meshValues.vertices[hh]);

                Vector3 worldNormal = rollingData.rollingRoot.ConvertDirectionTo(meshValues.normals[hh], filter.transform);

                bool isOnInfrontCylinderSide = cylinderRolldata.rollingLocalPlane.SameSide(cylinderRolldata.behindRollingPlane, worldVertexPos);

                newNormal[hh] = meshValues.normals[hh];

                if (isOnInfrontCylinderSide)
                {
                    Vector3 closestPointOnPlane = cylinderRolldata.rollingLocalPlane.ClosestPointOnPlane(worldVertexPos);

                    float distanceToRollPlane = Mathf.Abs(cylinderRolldata.rollingLocalPlane.GetDistanceToPoint(worldVertexPos));
                    float distToStartPlane = Mathf.Abs(cylinderRolldata.startLocalPlane.GetDistanceToPoint(worldVertexPos));
                    float distToSurface = Mathf.Abs(rollingData.surfaceLocalPlane.GetDistanceToPoint(worldVertexPos));

                    float fractionRotation = distanceToRollPlane / cylinderRolldata.rollingLocalCircumference;

                    float squeezeAmount = Mathf.Clamp01(distToStartPlane / 2f);

                    // Same winding as the ingredient code, except that the radius shrinks by a
                    // curve read at clamp01(distance to start plane / 2), which reaches its end
                    // value 2 units past the start plane.
                    float squeezeRadiusMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.cylinderRollRadiusModifier.Evaluate(squeezeAmount);

                    float rollRadius = cylinderRolldata.rollingLocalRadius * squeezeRadiusMod - distToSurface;

                    Quaternion rollingRotation = Quaternion.AngleAxis(fractionRotation * 360f, cylinderRolldata.rollingLocalAxis);
                    Vector3 rollingOffset = (rollingRotation * -rollingData.surfaceLocalPlane.normal).normalized * rollRadius;

                    Vector3 cylinderSurfacePos = closestPointOnPlane + rollingData.surfaceLocalPlane.normal * (cylinderRolldata.rollingLocalRadius - distToSurface) + rollingOffset;

                    Vector3 centerToSurfaceCenterProjectedPoint = Vector3.Project(cylinderSurfacePos - cylinderRolldata.centerLocalPos, cylinderRolldata.rollingLocalAxis);
                    // Nearest point on the axis line through centerLocalPos.
                    Vector3 projectedCenterPoint = cylinderRolldata.centerLocalPos + centerToSurfaceCenterProjectedPoint;
                    Vector3 projectedSurfacePoint = projectedCenterPoint + rollingData.surfaceLocalPlane.normal * cylinderRolldata.rollingLocalRadius;

                    Vector3 surfacePointToWhereItShouldBe = (cylinderSurfacePos - projectedCenterPoint).normalized * (rollRadius / cylinderRolldata.rollingLocalRadius);

                    float pinchAmount = 0;
                    bool first = true;
                    if (pressurePoints != null && pressurePoints.Count > 0)
                    {
                        for (int i2 = 0; i2 < Mathf.Min(MAX_PINCH_RECORDS, pressurePoints.Count); i2++)
                        {
                            RollingPressurePoint pressurePoint = pressurePoints[i2];

                            float distToPressurePoint = Vector3.Distance(projectedCenterPoint, pressurePoint.projectedPos);

                            // Linear falloff over 0.2 units: a vertex whose axis point lies 0.05
                            // from the pressure point gets 0.15, so pinch = pressure × 0.15 × 0.2
                            // = 0.03 × pressure.
                            float pressureRadiusMod = Mathf.Clamp01(PRESSURE_POINT_RADIUS - distToPressurePoint);

                            float perPinchAmount = pressurePoint.pressure * pressureRadiusMod * MAX_PINCH_WORLD_UNIT;

                            if (first)
                            {
                                first = false;
                                pinchAmount = perPinchAmount;
                            }
                            else
                            {
                                // The strongest pinch wins; pinches do not add up.
                                pinchAmount = Mathf.Max(pinchAmount, perPinchAmount);
                            }
                        }
                    }

                    // Pulls the vertex toward the axis; the step scales with rollRadius / radius,
                    // so vertices lying higher above the surface move less.
                    cylinderSurfacePos += -surfacePointToWhereItShouldBe * pinchAmount;

                    if (foundMainPressurePoint)
                    {
                        Vector3 newCylinderSurfacePos = mainPressurePointMat.MultiplyPoint3x4(cylinderSurfacePos);
                        float pressureScaleBufferMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.pressureScaleFalloff.Evaluate(distanceToRollPlane);
                        // A falloff curve read at the roll-plane distance blends in the main
                        // pressure squeeze.
                        cylinderSurfacePos = Vector3.Lerp(cylinderSurfacePos, newCylinderSurfacePos, pressureScaleBufferMod);
                    }

                    // The click-finish squash is applied last, to every wound vertex.
                    cylinderSurfacePos = centerPressureMat.MultiplyPoint3x4(cylinderSurfacePos);

                    // Normals take only the wind rotation, not the squeeze or the pinch.
                    newNormal[hh] = rollingRotation * meshValues.normals[hh];

                    newVertecies[hh] = (toLocal.MultiplyPoint3x4(cylinderSurfacePos)) - (offsetDelta);
                }
                else
                {
                    // Unwound vertices keep their original local position unless baking, in which
                    // case they go through the unscaled toLocal; offsetDelta is subtracted in both
                    // branches.
                    newVertecies[hh] = (bake ? toLocal.MultiplyPoint3x4(worldVertexPos) : meshValues.vertices[hh]) - (offsetDelta);
                }

                if (bake)
                {
                    Quaternion filterupRotation = Quaternion.FromToRotation(Vector3.up, filter.transform.up);
                    Quaternion localDirToDirectionRot = Quaternion.FromToRotation(filter.transform.InverseTransformDirection(dirAxis), filter.transform.InverseTransformDirection(dirVector));
                    Quaternion directionRotation = filterupRotation * localDirToDirectionRot;
                    // Shifts by the stored original position, then rotates by the filter's up
                    // rotation combined with a turn from dirAxis to dirVector in filter space.
                    newVertecies[hh] = directionRotation * (newVertecies[hh] + origPos);
                }
            }

            mesh.vertices = newVertecies;
            mesh.normals = newNormal;

            if (bake)
            {
                // Pairs with the baked vertices above, which now carry the offset, rotation and
                // scale.
                filter.transform.rotation = Quaternion.identity;
                filter.transform.localPosition = Vector3.zero;
                filter.transform.localScale = Vector3.one;
            }
        }
    }
}
