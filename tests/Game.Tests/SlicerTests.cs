using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SlicerTests
{
    static void AddFace(List<Vector3> vertices, List<int> indices, List<Vector3> normals, Vector3 normal, Vector3 u, Vector3 v)
    {
        int start = vertices.Count;
        Vector3 center = normal * 0.5f;
        vertices.Add(center - u * 0.5f - v * 0.5f);
        vertices.Add(center + u * 0.5f - v * 0.5f);
        vertices.Add(center + u * 0.5f + v * 0.5f);
        vertices.Add(center - u * 0.5f + v * 0.5f);
        for (int i = 0; i < 4; i++) normals.Add(normal);
        indices.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
    }

    /// <summary>A unit cube round the origin sliced by the plane through the horizontal line at height y; the cube's
    /// triangle index count comes out beside the slicer's output.</summary>
    static MeshSlicerOutput SliceCubeAt(float y, out int cubeIndexCount)
    {
        var vertices = new List<Vector3>();
        var indices = new List<int>();
        var normals = new List<Vector3>();
        AddFace(vertices, indices, normals, Vector3.up, Vector3.right, Vector3.forward);
        AddFace(vertices, indices, normals, Vector3.down, Vector3.forward, Vector3.right);
        AddFace(vertices, indices, normals, Vector3.right, Vector3.forward, Vector3.up);
        AddFace(vertices, indices, normals, Vector3.left, Vector3.up, Vector3.forward);
        AddFace(vertices, indices, normals, Vector3.forward, Vector3.up, Vector3.right);
        AddFace(vertices, indices, normals, Vector3.back, Vector3.right, Vector3.up);
        var uvs = new List<Vector2>();
        var colors = new List<Color32>();
        foreach (Vector3 vertex in vertices)
        {
            uvs.Add(new Vector2(vertex.x + 0.5f, vertex.y + 0.5f));
            colors.Add(new Color32(255, 255, 255, 255));
        }
        cubeIndexCount = indices.Count;
        return Slicer.SliceMesh(vertices, indices, uvs, normals, colors,
            new Vector3(-1f, y, 0f), new Vector3(1f, y, 0f), true, false,
            new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), Vector2.zero, Vector2.one);
    }

    [Fact]
    public void SliceMeshCutsACubeIntoTwoPiecesOnEitherSideOfThePlane()
    {
        // A horizontal cut through the middle: the plane y = 0.1.
        MeshSlicerOutput output = SliceCubeAt(0.1f, out _);

        Assert.True(output.indicesACount > 0 && output.indicesBCount > 0);
        Assert.Equal(output.verticesACount, Slicer.sliceA.vertices.Count);
        Assert.Equal(output.verticesBCount, Slicer.sliceB.vertices.Count);
        float sideA = Mathf.Sign(Average(Slicer.sliceA.vertices).y - 0.1f);
        Assert.All(Slicer.sliceA.vertices, v => Assert.True((v.y - 0.1f) * sideA >= -1e-4f));
        Assert.All(Slicer.sliceB.vertices, v => Assert.True((v.y - 0.1f) * sideA <= 1e-4f));
        Assert.Contains(Slicer.sliceA.vertices, v => Mathf.Abs(v.y - 0.1f) < 1e-4f);
    }

    [Fact]
    public void TheCutVerticesTakeTheUVsBetweenTheirEdgesCorners()
    {
        // The cube's UVs follow its x and y, so a vertex cut on any edge has the UV of its own place.
        SliceCubeAt(0.1f, out _);

        foreach (SliceGroup slice in new[] { Slicer.sliceA, Slicer.sliceB })
        {
            Assert.True(slice.cutVerticesIt > 0);
            for (int i = 0; i < slice.cutVerticesIt; i++)
            {
                Vector3 vertex = slice.vertices[slice.cutVertices[i]];
                Vector2 uv = slice.UVs[slice.cutVertices[i]];
                Assert.True((uv - new Vector2(vertex.x + 0.5f, vertex.y + 0.5f)).magnitude < 1e-4f, vertex + " has UV " + uv);
            }
        }
    }

    [Fact]
    public void SliceMeshWithALineThatMissesTheCubeLeavesItWholeOnOneSide()
    {
        // The plane y = 2 lies above the whole cube.
        MeshSlicerOutput output = SliceCubeAt(2f, out int cubeIndexCount);

        // Side B keeps every triangle; side A gets none, and fewer than 3 vertices (only the unused cap
        // centre), which is what SlicingTool.IsInvalidCut refuses.
        Assert.Equal(cubeIndexCount, output.indicesBCount);
        Assert.Equal(0, output.indicesACount);
        Assert.InRange(output.verticesACount, 0, 2);
    }

    static Vector3 Average(List<Vector3> points)
    {
        Vector3 sum = Vector3.zero;
        foreach (Vector3 point in points) sum += point;
        return sum / points.Count;
    }
}
