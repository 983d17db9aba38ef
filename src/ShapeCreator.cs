/*
 * Builds a Shape from a 2D outline: finds the bounding-box center, reverses a clockwise outline,
 * triangulates it, then fills vertices, normals, bounds and perimeter. Without UVs, points first
 * pass through the polygon collider and its optimizer and are read back.
 */
using UnityEngine;
using Collider2DOptimization;

public class ShapeCreator : MonoBehaviour
{
  [Header("References")]
  public PolygonCollider2D shapeCreator;
  public PolygonColliderOptimizer optimization;

  public Shape GetShape()
  {
    return CreateShape(shapeCreator.points);
  }

  public Shape CreateShape(Vector2[] points, Vector3[] uvs = null, bool repivot = true)
  {
    // With UVs given, points are used exactly as passed, keeping them matched index for index with
    // the UVs.
    if (uvs == null)
    {
      shapeCreator.SetPath(0, points);
      optimization.Recompute(true);
      points = shapeCreator.GetPath(0);
    }

    // Seeded with the first point; in the loop max gathers the smallest x and y and min the
    // largest, and only their midpoint, center, is used.
    var min = points[0];
    var max = min;

    var windingOrder = 0;

    for (int i = 0; i < points.Length; i++)
    {
      var point = points[i];
      var pointX = point.x;
      var pointY = point.y;

      // Calc Bounding Box
      if (pointX < max.x)
      {
        max.x = pointX;
      }
      else if (pointX > min.x)
      {
        min.x = pointX;
      }

      if (pointY < max.y)
      {
        max.y = pointY;
      }
      else if (pointY > min.y)
      {
        min.y = pointY;
      }

      // Calc Winding Order
      var prevIndex = i - 1;

      if (prevIndex < 0)
      {
        prevIndex += points.Length;
      }

      var nextIndex = (i + 1) % points.Length;

      Vector3 deltaA = points[nextIndex] - point;
      Vector3 deltaB = points[prevIndex] - point;

      // Counts corners where (next − p) × (prev − p) is negative; for the square
      // (0,0),(0,1),(1,1),(1,0) all four count, 4 > 2, so it is reversed.
      var z = deltaA.x * deltaB.y - deltaA.y * deltaB.x;

      if (z < 0f)
      {
        windingOrder++;
      }
    }

    var center = (min + max) * 0.5f;

    if (windingOrder > points.Length / 2)
    {
      // Copies are reversed, the uvs with their points, so the caller's arrays stay as given.
      points = (Vector2[])points.Clone();
      System.Array.Reverse(points);

      if (uvs != null)
      {
        uvs = (Vector3[])uvs.Clone();
        System.Array.Reverse(uvs);
      }
    }

    var triangulator = new Triangulator(points);
    var tris = triangulator.Triangulate();

    var verts = new Vector3[points.Length];
    var bounds = new Bounds(points[0] - center, Vector3.zero);

    var normals = new Vector3[points.Length];
    var colors = new Color32[points.Length];

    bool hasValidUVs = uvs != null;

    if (!hasValidUVs)
    {
      uvs = new Vector3[points.Length];
    }

    var normal = Vector3.forward;

    var length = verts.Length;
    var totalLength = 0f;

    // Starting from the last point makes the perimeter include the closing edge: a unit square
    // gives 4.
    float prevX = points[length - 1].x;
    float prevY = points[length - 1].y;

    for (int i = 0; i < length; i++)
    {
      var x = points[i].x;
      var y = points[i].y;

      var deltaX = x - prevX;
      var deltaY = y - prevY;
      totalLength += Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);

      prevX = x;
      prevY = y;

      // Center is subtracted only when repivot is set; the length above always uses unshifted
      // points.
      if (repivot)
      {
        x -= center.x;
        y -= center.y;
      }

      verts[i].x = x;
      verts[i].y = y;

      bounds.Encapsulate(verts[i]);

      int prevIndex = i - 1;

      if (prevIndex < 0)
      {
        prevIndex += verts.Length;
      }

      int nextIndex = (i + 1) % verts.Length;

      Vector3 deltaA = points[prevIndex] - points[i];
      Vector3 deltaB = points[nextIndex] - points[i];

      // The crosses with forward turn each adjacent edge a quarter turn about z; their normalized
      // sum is the point's normal.
      normals[i] = (Vector3.Normalize(Vector3.Cross(normal, deltaA) + Vector3.Cross(deltaB, normal)));
    }

    var shape = new Shape()
    {
      points = points,
      verts = verts,
      normals = normals,
      colors = colors,
      tris = tris,
      uvs = uvs,
      bounds = bounds,
      hasValidUVs = hasValidUVs,
      totalLength = totalLength
    };

    return shape;
  }
}
