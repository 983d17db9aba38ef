/*
 * Pushes the cylinder-roll state into the shader of each renderer in rollingData.meshRenderers.
 * Init must run first, since it fills the cached property IDs and the four-slot bulge ID arrays
 * that every other method indexes. InitMaterial turns on the ROLLING_ON keyword and writes the
 * static values, converted into each renderer's own space. RollMaterial then updates the plane,
 * axis, centre and bulge slots on each roll step. ResetMaterial zeroes them and turns the keyword
 * back off. Reading meshRenderer.material gives a per-renderer material instance, so these
 * settings do not touch a shared material.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollingCylinderMaterialSubComponent
{
    private Plane _tempPlane;
    private int _rollingPlaneID;
    private int _rollingAxisID;
    private int _rollingCircumferenceID;
    private int _rollingRadiusId;
    private int _noriPlaneID;
    private int _startPlaneID;
    private int _ditanceToRadiusBezierID;
    private int _distanceDividerID;
    private int _rollingCenterID;
    /// <summary>
    /// Four slots each, matching the fixed count of four in RollMaterial and ResetMaterial.
    /// </summary>
    private int[] _rollingBuldgesPosIDs;
    private int[] _rollingBuldgesInfoIDs;
    public void Init()
    {
        _tempPlane = new Plane();
        _rollingPlaneID = Shader.PropertyToID("_RollingPlane");
        _rollingAxisID = Shader.PropertyToID("_RollingAxis");
        _rollingCircumferenceID = Shader.PropertyToID("_RollingCircumference");
        _rollingRadiusId = Shader.PropertyToID("_RollingRadius");
        _noriPlaneID = Shader.PropertyToID("_NoriPlane");
        _startPlaneID = Shader.PropertyToID("_StartPlane");
        _ditanceToRadiusBezierID = Shader.PropertyToID("_DitanceToRadiusBezier");
        _distanceDividerID = Shader.PropertyToID("_DistanceDivider");
        _rollingCenterID = Shader.PropertyToID("_CenterPos");
        _rollingBuldgesPosIDs = new int[] { Shader.PropertyToID("_RollingBuldge0_pos"),Shader.PropertyToID("_RollingBuldge1_pos"),
    Shader.PropertyToID("_RollingBuldge2_pos"),Shader.PropertyToID("_RollingBuldge3_pos")};
        _rollingBuldgesInfoIDs = new int[] { Shader.PropertyToID("_RollingBuldge0_info"), Shader.PropertyToID("_RollingBuldge1_info"),
    Shader.PropertyToID("_RollingBuldge2_info"),Shader.PropertyToID("_RollingBuldge3_info")};
    }

    public void InitMaterials(RollingDataContainer rollingData, Vector3 rollingLocalPos, Vector3 rollingLocalAxis, Vector3 rollingLocalDirection,
    Vector3 startLocalPos, float rollingLocalCircumference, float rollingLocalRadius)
    {
        for (int i = 0; i < rollingData.meshRenderers.Length; i++)
        {
            MeshRenderer meshRenderer = rollingData.meshRenderers[i].GetComponent<MeshRenderer>();

            InitMaterial(rollingData, meshRenderer, rollingLocalPos,
                rollingLocalAxis, rollingLocalDirection, startLocalPos,
                rollingLocalCircumference, rollingLocalRadius);
        }


    }
    public void InitMaterial(RollingDataContainer rollingData, MeshRenderer meshRenderer, Vector3 rollingLocalPos, Vector3 rollingLocalAxis, Vector3 rollingLocalDirection,
     Vector3 startLocalPos, float rollingLocalCircumference, float rollingLocalRadius)
    {
        var tr = meshRenderer.transform;
        Material material = meshRenderer.material;
        // Converts lengths along up between rollingRoot and the renderer's transform and keeps
        // only the magnitude, so the shader gets sizes in the renderer's own scale.
        float circumferenceConverted = TransformExtensions.ConvertVectorTo(tr, Vector3.up * rollingLocalCircumference
            , rollingData.rollingRoot).magnitude;
        float radiusConverted = TransformExtensions.ConvertVectorTo(tr, Vector3.up * rollingLocalRadius, rollingData.rollingRoot).magnitude;
        // A fixed two units, converted the same way, passed as the distance divider.
        float divider = TransformExtensions.ConvertVectorTo(tr, Vector3.up * 2,
            rollingData.rollingRoot).magnitude; //DistanceDivider.
        // The surface plane through the root position, expressed for this renderer.
        Vector4 noriPlane = RollingUtils.ConstructLocalPlane(
            rollingData.rollingRoot.TransformDirection(rollingData.surfaceLocalPlane.normal),
            rollingData.rollingRoot.position, tr);
        // The start plane uses the roll direction through the start position; the rolling plane
        // below uses the same direction through the current position.
        Vector4 startPlane = RollingUtils.ConstructLocalPlane(
            rollingData.rollingRoot.TransformDirection(rollingLocalDirection),
            rollingData.rollingRoot.TransformPoint(startLocalPos), tr);

        Vector4 localPlane = RollingUtils.ConstructLocalPlane(rollingData.rollingRoot.TransformDirection(rollingLocalDirection),
            rollingData.rollingRoot.TransformPoint(rollingLocalPos), tr);
        Vector3 localAxis = TransformExtensions.ConvertDirectionTo(tr, rollingLocalAxis, rollingData.rollingRoot);

        material.EnableKeyword(ROLLING_ON_KEYWORD);
        material.SetFloat(_rollingCircumferenceID, circumferenceConverted);
        material.SetFloat(_rollingRadiusId, radiusConverted);
        material.SetVector(_noriPlaneID, noriPlane);
        // Always set to Vector4.one here.
        material.SetVector(_ditanceToRadiusBezierID, Vector4.one);
        material.SetFloat(_distanceDividerID, divider);
        material.SetVector(_rollingPlaneID, localPlane);
        material.SetVector(_rollingAxisID, localAxis);
        material.SetVector(_startPlaneID, startPlane);

        meshRenderer.material = material;
    }
    public void RollMaterials(RollingDataContainer rollingData, List<RollingBuldge> buldges, Vector3 rollingPos, Vector3 rollingLocalAxis, Vector3 rollingLocalDirection, Vector3 centerLocalPos)
    {
        for (int i = 0; i < rollingData.meshRenderers.Length; i++)
        {
            MeshRenderer meshRenderer = rollingData.meshRenderers[i];
            RollMaterial(rollingData, meshRenderer, rollingPos, rollingLocalAxis, rollingLocalDirection, centerLocalPos, buldges);
        }
    }
    public void RollMaterial(RollingDataContainer rollingData, MeshRenderer meshRenderer, Vector3 rollingLocalPos, Vector3 rollingLocalAxis, Vector3 rollingLocalDirection,
        Vector3 centerLocalPos, List<RollingBuldge> buldges)
    {
        var tr = meshRenderer.transform;
        Material material = meshRenderer.material;
        Vector4 localPlane = RollingUtils.ConstructLocalPlane(rollingData.rollingRoot.TransformDirection(rollingLocalDirection),
            rollingData.rollingRoot.TransformPoint(rollingLocalPos), tr);
        Vector3 localAxis = TransformExtensions.ConvertDirectionTo(tr, rollingLocalAxis, rollingData.rollingRoot);

        // Centre of the cylinder as computed in CylinderRollShape.Roll, converted into renderer
        // space.
        Vector4 localCenter = TransformExtensions.ConvertPointTo(tr, centerLocalPos, rollingData.rollingRoot);
        material.SetVector(_rollingPlaneID, localPlane);
        material.SetVector(_rollingAxisID, localAxis);
        material.SetVector(_rollingCenterID, localCenter);

        // A unit length along up, not the roll radius, is converted here and used to scale each
        // bulge's info.
        float radiusConverted = TransformExtensions.ConvertVectorTo(tr, Vector3.up, rollingData.rollingRoot).magnitude;
        int i = 0;

        if (buldges != null)
        {
            // Writes at most four bulges; i carries over so the loop below clears only the slots
            // left unused.
            for (; i < Mathf.Min(4, buldges.Count); i++)
            {
                RollingBuldge buldge = buldges[i];
                Vector3 pos = TransformExtensions.ConvertPointTo(tr, buldge.projectedPos, rollingData.rollingRoot);
                Vector3 info = radiusConverted * buldge.info;
                material.SetVector(_rollingBuldgesPosIDs[i], pos);
                material.SetVector(_rollingBuldgesInfoIDs[i], info);
            }
        }
        // Unused slots, or all four when buldges is null, get a zero position and
        // BULDGE_INFO_RESET, so no values stay from an earlier step.
        for (int j = i; j < 4; j++)
        {
            material.SetVector(_rollingBuldgesPosIDs[j], Vector3.zero);
            material.SetVector(_rollingBuldgesInfoIDs[j], BULDGE_INFO_RESET);
        }

        meshRenderer.material = material;
    }

    public void ResetMaterials(RollingDataContainer rollingData)
    {
        if (rollingData != null)
        {
            for (int i = 0; i < rollingData.meshRenderers.Length; i++)
            {
                MeshRenderer meshRenderer = rollingData.meshRenderers[i];
                ResetMaterial(meshRenderer);
            }
        }
    }
    public void ResetMaterial(MeshRenderer meshRenderer)
    {
        var tr = meshRenderer.transform;
        Material material = meshRenderer.material;
        material.SetVector(_rollingPlaneID, Vector4.zero);
        material.SetVector(_rollingAxisID, Vector3.zero);
        material.SetVector(_startPlaneID, Vector3.zero);
        material.SetVector(_rollingCenterID, Vector3.zero);

        for (int i = 0; i < 4; i++)
        {
            material.SetVector(_rollingBuldgesPosIDs[i], Vector3.zero);
            material.SetVector(_rollingBuldgesInfoIDs[i], BULDGE_INFO_RESET);
        }
        // The keyword is disabled last, after all values are zeroed.
        material.DisableKeyword(ROLLING_ON_KEYWORD);
        meshRenderer.material = material;
    }

    public bool CanBeRolledWithMaterials(MeshRenderer meshRenderer)
    {
        // Used to tell whether a renderer's shader exposes the rolling plane property. The ID is
        // only valid after Init.
        return meshRenderer.material.HasProperty(_rollingPlaneID);
    }
    /// <summary>
    /// Reset value for bulge info slots: zero in x and y, one in z.
    /// </summary>
    private static readonly Vector3 BULDGE_INFO_RESET = new Vector3(0, 0, 1);
    private const string ROLLING_ON_KEYWORD = "ROLLING_ON";
}
