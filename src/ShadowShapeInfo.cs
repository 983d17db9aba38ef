/*
 * A serializable pairing of a shadow shape with its mesh, looked up by
 * ShadowManager.GetShadowMesh.
 */
using System;
using UnityEngine;

[Serializable]
public class ShadowShapeInfo
{
    public ShadowShapeEnum shadowShape;
    public Mesh mesh;
}
