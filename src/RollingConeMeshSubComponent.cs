/*
 * Bends the vertices of each mesh in rollingData into a cone roll and writes them back to the
 * mesh. Vertices behind the rolling plane are wrapped around the rolling axis with the same math
 * as the ingredient code, pressed inward near pressure points, squeezed by the strongest pressure
 * point, and then scaled and turned by the click-finish animation around the roll centre. Outside
 * bake mode, vertices in front of the plane keep their original position minus the offset. Each
 * call starts from the original vertices and normals stored in MeshValues, so calls don't build on
 * one another. In bake mode the result is moved into a root-aligned space and the mesh transform
 * is reset.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RollingConeMeshSubComponent
{
    /// <summary>
    /// Per-axis squeeze in the frame built from rollingLocalDirection and the surface normal: the
    /// side axis X stretches by 15%, while the normal and rolling-direction axes shrink by 7%. The
    /// field is public and mutable, so changing it alters every later call.
    /// </summary>
    public static Vector3 SQUEEZE_SCALE = new Vector3(1.15f, 0.93f, 0.93f);

    public static void RollMeshes(RollingDataContainer rollingData, ConeRollShapeData coneRollData, List<RollingBuldge> buldges, List<RollingPressurePoint> pressurePoints, Vector3 offset, bool bake = false)
    {
        Vector3 projectedNormalsUp = rollingData.rollingRoot.TransformDirection(coneRollData.rollingLocalPlane.normal);
        Vector3 projectedNormalsForward = (coneRollData.rollingDirection == RollingDirection.CouterClockwise ? 1f : -1f) * rollingData.rollingRoot.forward;
        Vector3 projectedRollingAxis = Vector3.ProjectOnPlane(coneRollData.rollingLocalAxis, rollingData.surfaceLocalPlane.normal);
        // LookRotation makes local Z the rolling direction and local Y the surface normal, and
        // SQUEEZE_SCALE is applied in this frame.
        Quaternion rotation = Quaternion.LookRotation(coneRollData.rollingLocalDirection, rollingData.surfaceLocalPlane.normal);

        Matrix4x4 pressureMatrix = Matrix4x4.identity;
        float highestPressure = float.MinValue;
        bool useMatrix = false;

        if (pressurePoints != null)
        {
            // Only the first four pressure points are used, here and in the vertex push below.
            for (int i = 0; i < Mathf.Min(4, pressurePoints.Count); i++)
            {
                RollingPressurePoint pressurePoint = pressurePoints[i];


                Vector3 addedScaleForFinger = Vector3.LerpUnclamped(Vector3.one, SQUEEZE_SCALE, pressurePoint.pullMod * pressurePoint.timeMod);
                // The pull term squares the squeeze: with pullMod*timeMod at 1, X becomes 1.15 ×
                // 1.15 = 1.3225 and Y and Z 0.93 × 0.93 = 0.8649. Pressure then lerps unclamped
                // from no squeeze to that, so pressure above 1 overshoots.
                Vector3 currentSqueezeScale = Vector3.Scale(SQUEEZE_SCALE, addedScaleForFinger);

                Vector3 lerpedSQS = Vector3.LerpUnclamped(Vector3.one, currentSqueezeScale, pressurePoint.pressure);

                Matrix4x4 squeezeMatrix = Matrix4x4.TRS(pressurePoint.closestPointOnRollPlane, rotation, lerpedSQS);
                Matrix4x4 offsetSqueezeMatrix = (Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one) * Matrix4x4.Translate(-pressurePoint.closestPointOnRollPlane));
                // Moves the point to the origin, undoes the frame rotation, then scales in the
                // frame and moves back, so the squeeze acts about closestPointOnRollPlane along
                // the roll frame's axes.
                Matrix4x4 wholeSqueezeMatrix = squeezeMatrix * offsetSqueezeMatrix;

                // Only the highest-pressure point's matrix is kept, and on ties the earlier point
                // wins. Any real pressure beats float.MinValue, so one point is enough to set
                // useMatrix.
                if (pressurePoint.pressure > highestPressure)
                {
                    highestPressure = pressurePoint.pressure;
                    pressureMatrix = wholeSqueezeMatrix;
                    useMatrix = true;
                }
            }
        }

        float clickCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rollClickFinnishedScaleCurve.Evaluate(rollingData.clickFinnishTime);
        Vector3 finishScale = Vector3.Lerp(Vector3.one, SQUEEZE_SCALE, clickCurve);

        float clickRotCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rollClickFinnishedRotationCurve.Evaluate(rollingData.clickFinnishTime);
        // AngleAxis takes degrees, so the rotation curve's value is an angle in degrees about the
        // surface normal.
        Quaternion finishRotation = Quaternion.AngleAxis(clickRotCurve, rollingData.surfaceLocalPlane.normal)*rotation ;
        Matrix4x4 scaleMatrix = Matrix4x4.TRS(coneRollData.centerLocalPos, finishRotation, finishScale);
        Matrix4x4 offsetScaleMatrix = (Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(finishRotation), Vector3.one) * Matrix4x4.Translate(-coneRollData.centerLocalPos));
        // Same scale-about-a-point construction as the pressure matrix, centred on centerLocalPos;
        // with the curves at 0 it leaves points in place.
        Matrix4x4 wholeScaleMatrix = scaleMatrix * offsetScaleMatrix;

        for (int i = 0; i < rollingData.meshFilters.Length; i++)
        {
            MeshFilter mf = rollingData.meshFilters[i];
            Mesh mesh = rollingData.meshes[i];
            MeshValues mv = rollingData.meshesOrigValues[i];
            // These output buffers are reused between calls, and every entry is rewritten below.
            Vector3[] newVertecies = mv.verteciesBuffer;
            Vector3[] normals = mv.normalsBuffer;

            Quaternion fromUpToOrientation = Quaternion.FromToRotation(Vector3.up, mf.transform.up);
            Vector3 offsetToCenter = rollingData.rollingRoot.ConvertDirectionFrom(offset, mf.transform); 
            Vector3 meshOrig = rollingData.meshesOrigPosRot[i].position;
            Vector3 scaleOrig = mf.transform.localScale;

            // Maps mesh-local vertices into rolling-root space, where all the plane and cone data
            // live; localToParentMatrix maps them back.
            Matrix4x4 parentToLocalMatrix = (rollingData.rollingRoot.worldToLocalMatrix * mf.transform.localToWorldMatrix);
            Matrix4x4 localToParentMatrix = (mf.transform.worldToLocalMatrix * rollingData.rollingRoot.localToWorldMatrix);

            if (bake)
            {
                // Bake builds the return matrix without the mesh transform's scale, so that scale
                // stays in the vertex data once localScale is set to one below.
                localToParentMatrix = (Matrix4x4.TRS(mf.transform.position,mf.transform.rotation, Vector3.one).inverse * rollingData.rollingRoot.localToWorldMatrix);
            }

            for (int j = 0; j < mv.vertices.Length; j++)
            {
                Vector3 localPointInRollerSpace = parentToLocalMatrix.MultiplyPoint3x4(mv.vertices[j]);
                
                bool fartherDownInRoller = coneRollData.rollingLocalPlane.SameSide(coneRollData.behindRollingPlane, localPointInRollerSpace);

                // The normal is first reset from the original, so a vertex in front of the plane
                // can't keep a rotated normal from an earlier call.
                normals[j] = mv.normals[j];

                if (fartherDownInRoller)
                {
                    Vector3 projectedPoint = coneRollData.rollingLocalPlane.ClosestPointOnPlane(localPointInRollerSpace);
                    // Absolute depth past the rolling plane, used only for the pressure falloff
                    // curve; the signed height above the surface drives the wrap.
                    float heightFromPlane = Mathf.Abs(coneRollData.rollingLocalPlane.GetDistanceToPoint(localPointInRollerSpace));
                    float heightFromPlaneOrig = rollingData.surfaceLocalPlane.GetDistanceToPoint(localPointInRollerSpace);

                    Vector3 center = coneRollData.coneCenterLocalPos + rollingData.surfaceLocalPlane.normal * (heightFromPlaneOrig);
                    Vector3 vectorToPoint = localPointInRollerSpace - center;
                    float distanceToPoint = vectorToPoint.magnitude;

                    Vector3 vectorToPointProjected = Vector3.ProjectOnPlane(vectorToPoint, rollingData.surfaceLocalPlane.normal);
                    Vector3 newPositionProjected = Vector3.ProjectOnPlane(vectorToPoint, coneRollData.rollingLocalPlane.normal).normalized * distanceToPoint * Mathf.Sign(Vector3.Dot(vectorToPointProjected, projectedRollingAxis));
                    Vector3 newPosition = center + newPositionProjected;

                    float angleToPoint = Vector3.Angle(vectorToPoint, projectedRollingAxis) * Mathf.Deg2Rad;

                    float deltaAngle = (angleToPoint * coneRollData.coneAngleSpeed) * (coneRollData.rollingDirection == RollingDirection.CouterClockwise ? 1f : -1f);

                    float radius = coneRollData.initRadius + (distanceToPoint * coneRollData.radiusGrowth);

                    float deltaHeight = radius - heightFromPlaneOrig;

                    Quaternion deltaRot = Quaternion.AngleAxis(deltaAngle * Mathf.Rad2Deg, coneRollData.rollingLocalAxis);
                    Vector3 up = (deltaRot * -rollingData.surfaceLocalPlane.normal).normalized * deltaHeight;

                    Vector3 heightPosition = newPosition + rollingData.surfaceLocalPlane.normal * (radius - heightFromPlaneOrig) + up;

                    Vector3 projectedBottomPoint = newPosition + rollingData.surfaceLocalPlane.normal * (radius);
                    // Points from newPosition plus the normal times radius toward the wrapped
                    // vertex, weighted by (radius − height)/radius: full strength for a vertex on
                    // the surface, none for one at a height equal to the radius.
                    Vector3 pushDirection = (heightPosition - projectedBottomPoint).normalized * (deltaHeight / radius);
                    float pushAmount = 0f;
                    bool isFirst = true;

                    if (pressurePoints != null)
                    {
                        for (int k = 0; k < Mathf.Min(4, pressurePoints.Count); k++)
                        {
                            RollingPressurePoint pressurePoint = pressurePoints[k];

                            float closeness = Vector3.Distance(projectedBottomPoint, pressurePoint.projectedPos);
                            float distanceCurveValue = Mathf.Clamp01(0.2f-closeness);
                            // Only pressure points within 0.2 of projectedBottomPoint count, and
                            // the largest push wins. Example: pressure 1 at distance 0.05 gives
                            // 0.15 × 0.2 = 0.03.
                            float amount = pressurePoint.pressure * distanceCurveValue * 0.2f;

                            if (isFirst)
                            {
                                isFirst = false;
                                pushAmount = amount;
                            }
                            else
                            {
                                pushAmount = Mathf.Max(pushAmount, amount);
                            }
                        }
                    }

                    heightPosition += -pushDirection * pushAmount;

                    if (useMatrix)
                    {
                        Vector3 squeezedPosition = pressureMatrix.MultiplyPoint3x4(heightPosition);
                        // The squeeze fades by a curve of the vertex's depth past the rolling
                        // plane.
                        float pressureFalloff = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.pressureScaleFalloff.Evaluate(heightFromPlane);
                        heightPosition = Vector3.Lerp(heightPosition, squeezedPosition, pressureFalloff);
                    }

                    // The click-finish scale and turn come last and apply to wrapped vertices
                    // only.
                    heightPosition = wholeScaleMatrix.MultiplyPoint3x4(heightPosition);

                    // Normals follow only the wrap turn; the squeeze and finish matrices don't
                    // change them.
                    normals[j] = deltaRot * mv.normals[j];

                    newVertecies[j] = localToParentMatrix.MultiplyPoint3x4(heightPosition) - offsetToCenter;
                }
                else
                {
                    // In bake mode even unwrapped vertices go through the scale-free round trip,
                    // so every vertex ends up in the same baked space.
                    newVertecies[j] = (bake ? localToParentMatrix.MultiplyPoint3x4(localPointInRollerSpace) : mv.vertices[j]) - offsetToCenter;
                }

                if (bake)
                {
                    Vector3 orientationProjected = mf.transform.InverseTransformDirection(projectedNormalsUp);
                    Vector3 rotationProjected = mf.transform.InverseTransformDirection(projectedNormalsForward);
                    Quaternion orientationOfRealWorldRightSmall = Quaternion.FromToRotation(orientationProjected, rotationProjected);
                    Quaternion rotateAroundOrigin = fromUpToOrientation * orientationOfRealWorldRightSmall;

                    float signedAngle = Vector3.Angle(orientationProjected, rotationProjected);

                    // Vector3.Angle returns 0 to 180, so this branch runs only when the two
                    // directions are exactly opposite, where FromToRotation has no single turn
                    // axis.
                    if (signedAngle >= 180f)
                    {
                        rotateAroundOrigin = Quaternion.Euler(0f, 180f, 0f) * rotateAroundOrigin;
                    }

                    // meshOrig is added because the transform's local position is zeroed below,
                    // which moves the mesh's offset into the vertices.
                    newVertecies[j] = (rotateAroundOrigin * (newVertecies[j] + meshOrig));
                }
            }

            mesh.vertices = newVertecies;
            mesh.normals = normals;

            if (bake)
            {
                // After baking, the transform's position is zeroed, its scale set to one, and its
                // rotation set to the inverse of the stored original rotation.
                mf.transform.localRotation = Quaternion.Inverse(rollingData.origPosRot.rotation);
                mf.transform.localPosition = Vector3.zero;
                mf.transform.localScale = Vector3.one;
            }
        }
    }
}
