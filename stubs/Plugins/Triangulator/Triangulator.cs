// Stand-in for the community Triangulator script: ear-clipping triangulation of a simple polygon.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator
{
    readonly List<Vector2> _points;

    public Triangulator(Vector2[] points)
    {
        _points = new List<Vector2>(points);
    }

    /// <summary>Indices into the points, three per triangle, wound the same way as the polygon.</summary>
    public int[] Triangulate()
    {
        List<int> indices = new List<int>();
        int n = _points.Count;
        if (n < 3)
        {
            return indices.ToArray();
        }
        List<int> polygon = new List<int>(n);
        bool counterClockwise = Area() > 0f;
        for (int i = 0; i < n; i++)
        {
            polygon.Add(counterClockwise ? i : n - 1 - i);
        }
        int guard = 2 * n;
        int v = n - 1;
        while (polygon.Count > 2)
        {
            if (guard-- <= 0)
            {
                break;
            }
            int count = polygon.Count;
            int u = v % count;
            v = (u + 1) % count;
            int w = (v + 1) % count;
            if (IsEar(polygon, u, v, w))
            {
                indices.Add(polygon[u]);
                indices.Add(polygon[v]);
                indices.Add(polygon[w]);
                polygon.RemoveAt(v);
                guard = 2 * polygon.Count;
            }
        }
        if (!counterClockwise)
        {
            indices.Reverse();
        }
        return indices.ToArray();
    }

    float Area()
    {
        float area = 0f;
        for (int p = _points.Count - 1, q = 0; q < _points.Count; p = q++)
        {
            area += _points[p].x * _points[q].y - _points[q].x * _points[p].y;
        }
        return area * 0.5f;
    }

    bool IsEar(List<int> polygon, int u, int v, int w)
    {
        Vector2 a = _points[polygon[u]], b = _points[polygon[v]], c = _points[polygon[w]];
        if ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) < Mathf.Epsilon)
        {
            return false;
        }
        for (int p = 0; p < polygon.Count; p++)
        {
            if (p == u || p == v || p == w) continue;
            if (InsideTriangle(a, b, c, _points[polygon[p]])) return false;
        }
        return true;
    }

    static bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
    {
        float ab = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        float bc = (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x);
        float ca = (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x);
        return ab >= 0f && bc >= 0f && ca >= 0f;
    }
}
