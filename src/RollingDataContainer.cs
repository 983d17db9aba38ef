using UnityEngine;

/// <summary>
/// Everything a roll shape needs about the mat and its layer meshes, built once per set of layers.
/// </summary>
public class RollingDataContainer
{
    public Transform rollingRoot;
    public TransformState origPosRot;
    public Bounds rollBounds;
    public Vector3[] rollerCorners;
    public Plane surfacePlane;
    public Plane surfaceLocalPlane;

    public MeshRenderer[] meshRenderers;
    public MeshFilter[] meshFilters;
    public Mesh[] meshes;
    public TransformState[] meshesOrigPosRot;
    public MeshValues[] meshesOrigValues;

    /// <summary>
    /// Time into the click-finish curves; -1 while no click-finish runs.
    /// </summary>
    public float clickFinnishTime = -1f;

    public RollingDataContainer(Transform rollingRoot, TransformState origPosRot, Bounds rollBounds, Vector3[] rollerCorners,
        Plane surfacePlane, Plane surfaceLocalPlane, MeshRenderer[] meshRenderers, MeshFilter[] meshFilters, Mesh[] meshes,
        TransformState[] meshesOrigPosRot, MeshValues[] meshesOrigValues)
    {
        this.rollingRoot = rollingRoot;
        this.origPosRot = origPosRot;
        this.rollBounds = rollBounds;
        this.rollerCorners = rollerCorners;
        this.surfacePlane = surfacePlane;
        this.surfaceLocalPlane = surfaceLocalPlane;
        this.meshRenderers = meshRenderers;
        this.meshFilters = meshFilters;
        this.meshes = meshes;
        this.meshesOrigPosRot = meshesOrigPosRot;
        this.meshesOrigValues = meshesOrigValues;
    }
}
