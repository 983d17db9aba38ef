/*
 * Shares one static list per mesh attribute, which the Get* extensions fill and return so reading
 * mesh data reuses buffers instead of allocating. Each call replaces the contents of the list
 * returned by any earlier call of the same kind, so callers must copy data they want to keep
 * before reading another mesh.
 */
using UnityEngine;
using System.Collections.Generic;

// reusable vertex buffer for mesh
// hopefully to limit memory allocation when updating vertex
public static class MeshUtils {

  // change to bigger value when mesh resize size get bigger
  private const int BUFFER_SIZE = 1000;
  public static List<Color32> colors = new List<Color32>(BUFFER_SIZE);
  public static List<Vector3> vertices = new List<Vector3>(BUFFER_SIZE);
  public static List<Vector3> normals = new List<Vector3>(BUFFER_SIZE);
  public static List<Vector4> tangents = new List<Vector4>(BUFFER_SIZE);
  /// <summary>
  /// Sized for three triangle indices per buffered vertex.
  /// </summary>
  public static List<int> triangles = new List<int>(BUFFER_SIZE * 3);
  public static List<Vector2> uvs = new List<Vector2>(BUFFER_SIZE);

  private static void CheckBufferResize<T>(Mesh mesh, List<T> list) where T : struct {
    if (mesh.vertexCount > list.Capacity) {
      Debug.Log("[Mesh Utils] Mesh '" + mesh.name + "' caused " + typeof(T) + " buffer to grow from #" + list.Capacity + " to #" + mesh.vertexCount);
    }
  }

  public static List<Vector4> GetTangents(this Mesh mesh) {
    mesh.GetTangents(tangents);
    return tangents;
  }

  public static List<Vector3> GetNormals(this Mesh mesh) {
    mesh.GetNormals(normals);
    return normals;
  }

  public static List<Color32> GetColors(this Mesh mesh) {
    mesh.GetColors(colors);
    return colors;
  }

  public static List<int> GetTriangles(this Mesh mesh) {
    // Reads indices of submesh 0 only.
    mesh.GetTriangles(triangles, 0);
    return triangles;
  }

  public static List<Vector3> GetVertices(this Mesh mesh) {
    mesh.GetVertices(vertices);
    return vertices;
  }

  public static List<Vector2> GetUVs(this Mesh mesh) {
    // Reads UV channel 0 only.
    mesh.GetUVs(0, uvs);
    return uvs;
  }

}
