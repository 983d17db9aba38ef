// Blank placeholder art for the scene builders: plain meshes, materials without textures, silent clips.
using UnityEngine;

public static class Placeholder
{
    /// <summary>A new GameObject under parent (or at the root) at a local position.</summary>
    public static GameObject Child(Transform parent, string name, Vector3 localPosition = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>Adds a component to a new child object.</summary>
    public static T Child<T>(Transform parent, string name, Vector3 localPosition = default(Vector3)) where T : Component
    {
        return Child(parent, name, localPosition).AddComponent<T>();
    }

    /// <summary>A unit cube centred on the origin, 24 vertices with normals and uvs.</summary>
    public static Mesh CubeMesh(string name = "Cube")
    {
        return CubeMesh(name, Vector3.one);
    }

    /// <summary>A box of the given size centred on the origin, 24 vertices with normals and uvs.</summary>
    public static Mesh CubeMesh(string name, Vector3 size)
    {
        Vector3[] faceNormals = { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
        Vector3[] vertices = new Vector3[24];
        Vector3[] normals = new Vector3[24];
        Vector2[] uvs = new Vector2[24];
        int[] triangles = new int[36];
        for (int f = 0; f < 6; f++)
        {
            Vector3 n = faceNormals[f];
            Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
            Vector3 v = Vector3.Cross(n, u);
            Vector3 c = n * 0.5f;
            Vector3[] corners = { c - u * 0.5f - v * 0.5f, c + u * 0.5f - v * 0.5f, c + u * 0.5f + v * 0.5f, c - u * 0.5f + v * 0.5f };
            for (int i = 0; i < 4; i++)
            {
                vertices[f * 4 + i] = Vector3.Scale(corners[i], size);
                normals[f * 4 + i] = n;
                uvs[f * 4 + i] = new Vector2(i == 1 || i == 2 ? 1 : 0, i >= 2 ? 1 : 0);
            }
            int[] quad = { 0, 1, 2, 0, 2, 3 };
            for (int i = 0; i < 6; i++)
            {
                triangles[f * 6 + i] = f * 4 + quad[i];
            }
        }
        return BuildMesh(name, vertices, normals, uvs, triangles);
    }

    /// <summary>A unit quad in the XY plane facing -Z (towards a camera looking down +Z).</summary>
    public static Mesh QuadMesh(string name = "Quad")
    {
        return BuildMesh(name,
            new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) },
            new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
            new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
            new[] { 0, 2, 1, 0, 3, 2 });
    }

    /// <summary>A mesh of the given data with its bounds computed.</summary>
    public static Mesh BuildMesh(string name, Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] triangles)
    {
        Mesh mesh = new Mesh { name = name };
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>A material with no texture.</summary>
    public static Material Material(string name = "Placeholder")
    {
        return new Material(Shader.Find("Standard")) { name = name };
    }

    /// <summary>A MeshFilter and MeshRenderer showing a mesh (a cube by default) with a plain material.</summary>
    public static MeshRenderer Renderer(GameObject go, Mesh mesh = null)
    {
        go.AddComponent<MeshFilter>().sharedMesh = mesh ?? CubeMesh();
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = Material(go.name);
        return renderer;
    }

    /// <summary>A silent clip of the given length.</summary>
    public static AudioClip Clip(string name, float seconds = 1f)
    {
        const int frequency = 44100;
        return AudioClip.Create(name, Mathf.Max(1, (int)(seconds * frequency)), 1, frequency, false);
    }

    /// <summary>A one-shot sound asset with one silent clip.</summary>
    public static SAEffect Effect(string name, float seconds = 0.2f)
    {
        SAEffect effect = ScriptableObject.CreateInstance<SAEffect>();
        effect.name = name;
        effect.Clips = new[] { Clip(name, seconds) };
        return effect;
    }

    /// <summary>A looping sound asset with one silent clip.</summary>
    public static SALoop Loop(string name, float seconds = 1f)
    {
        SALoop loop = ScriptableObject.CreateInstance<SALoop>();
        loop.name = name;
        loop.Clips = new[] { Clip(name, seconds) };
        return loop;
    }
}
