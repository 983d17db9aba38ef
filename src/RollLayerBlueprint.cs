using System;
using UnityEngine;

/// <summary>
/// Asset describing one kind of sheet layer on the roll mat (nori, rice, ...).
/// </summary>
[CreateAssetMenu]
public class RollLayerBlueprint : ScriptableObject
{
    public FoodBlueprint foodBlueprint;
    public Mesh mesh;
    public Material material;
    /// <summary>
    /// Thickness one layer adds to the stack.
    /// </summary>
    public float layerHeight = 0.005f;
    /// <summary>
    /// The mesh's up axis, in layer space; the layer is turned so that it points along the mat's up.
    /// </summary>
    public Vector3 layerUp = Vector3.up;

    [NonSerialized] private MeshValues _meshValues;

    public Mesh GetMesh()
    {
        return mesh;
    }

    public Material GetMaterial()
    {
        return material;
    }

    /// <summary>
    /// The undeformed vertices and normals of the mesh, read once and shared by all layers of this
    /// blueprint.
    /// </summary>
    public MeshValues GetMeshValues()
    {
        if (_meshValues == null)
        {
            _meshValues = new MeshValues(mesh);
        }

        return _meshValues;
    }
}
