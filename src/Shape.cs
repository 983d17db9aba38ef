/*
 * Holds a polygon outline with mesh data built from it: vertices, normals, colors, triangles,
 * bounds, perimeter and UVs.
 */
using UnityEngine;

[System.Serializable]
public class Shape
{
  public FoodExtrusionFoodShapeType shapeType;

  public Vector2[] points;
  public float totalLength;

  public Vector3[] verts;
  public Vector3[] normals;
  public Color32[] colors;
  public int[] tris;
  public Bounds bounds;

  public Vector3[] uvs;
  [System.NonSerialized]
  Vector2[] _uvs;
  [System.NonSerialized]
  public bool hasValidUVs = false;

  public Vector2[] GetUVs()
  {
    // Allocated once, sized to the points at the first call, and reused afterwards.
    if (_uvs == null)
    {
      _uvs = new Vector2[points.Length];
    }

    return _uvs;
  }

  public void Draw(Transform transform)
  {
  }
}
