/*
 * Accumulates mesh data in parallel lists of positions, normals, UVs and colors plus a triangle
 * index list, and keeps a fixed array of each vertex after Slicer.ReduceVectorPrecission for
 * lookups by index. The It counters mark how much of each buffer is in use, and ResetIterators
 * must run before reuse. Two add methods weld vertices: AddVertexCaching against earlier cached
 * vertices by reduced position, AddCutVertexWithUVAndNormal against earlier cut vertices by exact
 * position and UV.
 */
using System.Collections.Generic;
using UnityEngine;

public class SliceGroup
{
    /// <summary>
    /// Capacity of the fixed arrays; more than 8192 vertices or cached entries overflow them, while
    /// the lists only start at this capacity.
    /// </summary>
    public const int BUFFER_SIZE = 0x2000;
    public int verticesIt;
    public int indicesIt;
    public int cutVerticesIt;
    public int verticesCacheIt;
    public int[] intersections = new int[2];
    public int[] cutVertices = new int[BUFFER_SIZE];
    public int[] verticesCache = new int[BUFFER_SIZE];
    public List<Vector3> vertices = new List<Vector3>(BUFFER_SIZE);
    public List<Vector3> normals = new List<Vector3>(BUFFER_SIZE);
    public List<Vector2> UVs = new List<Vector2>(BUFFER_SIZE);
    public List<Color32> vertexColors = new List<Color32>(BUFFER_SIZE);
    public List<int> indices = new List<int>(BUFFER_SIZE);
    public Vector3[] verticesHashed = new Vector3[BUFFER_SIZE];

    /// <summary>
    /// The fixed arrays keep old contents; zeroing the counters is enough because reads only go
    /// below them.
    /// </summary>
    public void ResetIterators()
    {
        this.verticesIt = 0;
        this.indicesIt = 0;
        this.cutVerticesIt = 0;
        this.verticesCacheIt = 0;
        this.vertices.Clear();
        this.indices.Clear();
        this.vertexColors.Clear();
        this.UVs.Clear();
        this.normals.Clear();
    }

    /// <summary>
    /// Adds only the position, so normals, UVs and colors fall behind until the At methods fill the
    /// slot.
    /// </summary>
    public int AddVertex(ref Vector3 vertex)
    {
        this.vertices.Add(vertex);
        this.verticesHashed[this.verticesIt] = Slicer.ReduceVectorPrecission(vertex);
        this.verticesIt++;
        return (this.verticesIt - 1);
    }

    public Vector3 GetVertex(int it)
    {
        return this.vertices[it];
    }

    public int AddVertexCaching(Vector3 vertex)
    {
        Vector3 hashed = Slicer.ReduceVectorPrecission(vertex);
        // Linear search of the entries added through this method only, so vertices from AddVertex
        // are never matched.
        for (int i = 0; i < this.verticesCacheIt; i++)
        {
            Vector3 cached = this.verticesHashed[this.verticesCache[i]];
            if ((hashed.x == cached.x) && (hashed.y == cached.y))
            {
                float z = hashed.z;
                Vector3 cachedAgain = this.verticesHashed[this.verticesCache[i]];
                if (z == cachedAgain.z)
                {
                    return this.verticesCache[i];
                }
            }
        }
        this.vertices.Add(vertex);
        this.verticesHashed[this.verticesIt] = hashed;
        // verticesCacheIt is advanced here, so each new entry takes the next slot and is searched
        // by later calls.
        this.verticesCache[this.verticesCacheIt++] = this.verticesIt;
        this.verticesIt++;
        return (this.verticesIt - 1);
    }

    public void AddTriangle(int a, int b, int c)
    {
        this.indices.Add(a);
        this.indices.Add(b);
        this.indices.Add(c);
        this.indicesIt += 3;
    }

    public void AddTriangle(int[] tris)
    {
        this.indices.Add(tris[0]);
        this.indices.Add(tris[1]);
        this.indices.Add(tris[2]);
        this.indicesIt += 3;
    }

    /// <summary>
    /// Appends to all four attribute lists together, keeping them aligned, and returns the index
    /// taken before the counter advanced.
    /// </summary>
    public int AddVertexWithUVAndNormal(Vector3 vertex, Vector2 UV, Vector3 normal, Color32 color)
    {
        int verticesIt = this.verticesIt;
        this.verticesIt = verticesIt + 1;
        this.vertices.Add(vertex);
        this.normals.Add(normal);
        this.vertexColors.Add(color);
        this.UVs.Add(UV);
        this.verticesHashed[verticesIt] = Slicer.ReduceVectorPrecission(vertex);
        return verticesIt;
    }

    public void AddUVAt(Vector2 uv, int it)
    {
        // An index at or past the end appends at the end: with 3 UVs, it 5 stores the UV at 3.
        int diff = it - this.UVs.Count;
        if (diff >= 0)
        {
            this.UVs.Add(uv);
        }
        else
        {
            this.UVs[it] = uv;
        }
    }

    public void AddNormalAt(Vector3 normal, int it)
    {
        int diff = it - this.normals.Count;
        if (diff >= 0)
        {
            this.normals.Add(normal);
        }
        else
        {
            this.normals[it] = normal;
        }
    }

    public void AddColorAt(Color32 color, int it)
    {
        int diff = it - this.vertexColors.Count;
        if (diff >= 0)
        {
            this.vertexColors.Add(color);
        }
        else
        {
            this.vertexColors[it] = color;
        }
    }

    /// <summary>
    /// Unlike the other adders this leaves verticesIt unchanged, so the caller keeps the counter in
    /// step.
    /// </summary>
    public void AddVertexAt(Vector3 vertex, int index)
    {
        int diff = index - this.vertices.Count;
        if (diff >= 0)
        {
            this.vertices.Add(vertex);
        }
        else
        {
            this.vertices[index] = vertex;
        }
        this.verticesHashed[index] = Slicer.ReduceVectorPrecission(vertex);
    }

    public int AddCutVertexWithUVAndNormal(Vector3 vertex, Vector2 uv, Vector3 normal, Color32 color)
    {
        // Matches by exact position and UV, so one position with two UVs yields two vertices; a
        // match keeps the normal and color it was first added with.
        for (int i = 0; i < this.cutVerticesIt; i++)
        {
            Vector3 existing = this.vertices[this.cutVertices[i]];
            if ((vertex.x == existing.x) && (vertex.y == existing.y))
            {
                float z = vertex.z;
                Vector3 existingAgain = this.vertices[this.cutVertices[i]];
                if (z == existingAgain.z)
                {
                    Vector2 existingUV = this.UVs[this.cutVertices[i]];
                    if ((uv.x == existingUV.x) && (uv.y == existingUV.y))
                    {
                        return this.cutVertices[i];
                    }
                }
            }
        }
        int newIndex = this.AddVertexWithUVAndNormal(vertex, uv, normal, color);
        this.cutVertices[this.cutVerticesIt++] = newIndex;
        return newIndex;
    }
}
