using UnityEngine;

/// <summary>
/// Original vertices and normals of a mesh, plus same-length scratch buffers for deformed copies.
/// </summary>
public class MeshValues
{
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector3[] verteciesBuffer;
    public Vector3[] normalsBuffer;

    public MeshValues(Mesh mesh)
    {
        vertices = mesh.vertices;
        normals = mesh.normals;
        verteciesBuffer = new Vector3[vertices.Length];
        normalsBuffer = new Vector3[vertices.Length];
    }
}
