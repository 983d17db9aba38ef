// Stand-in for Unity's Mesh and MeshFilter: real vertex data, sub-meshes, bounds and normals; nothing is uploaded.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace UnityEngine
{
    // Internal arrays are never changed in place (always replaced), so copies may share them.
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Color32[] _colors = new Color32[0];
        private Vector2[][] _uvs = new Vector2[8][];
        private int[][] _subMeshes = { new int[0] };
        private Matrix4x4[] _bindposes = new Matrix4x4[0];
        private BoneWeight[] _boneWeights = new BoneWeight[0];

        public Bounds bounds { get; set; }
        public int vertexCount { get { return _vertices.Length; } }
        public int subMeshCount
        {
            get { return _subMeshes.Length; }
            set
            {
                int[][] subs = new int[value][];
                for (int i = 0; i < value; i++) subs[i] = i < _subMeshes.Length ? _subMeshes[i] : new int[0];
                _subMeshes = subs;
            }
        }

        public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
        public Color32[] colors32 { get { return Copy(_colors); } set { _colors = Copy(value); } }
        public Vector2[] uv { get { return Copy(_uvs[0] ?? new Vector2[0]); } set { SetUVChannel(0, Copy(value)); } }
        public Matrix4x4[] bindposes { get { return Copy(_bindposes); } set { _bindposes = Copy(value); } }
        public BoneWeight[] boneWeights { get { return Copy(_boneWeights); } set { _boneWeights = Copy(value); } }

        // Like Unity, assigning triangles makes a single sub-mesh and recalculates the bounds.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in _subMeshes) all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                // Any index list is stored as given; Unity instead rejects a list whose length is
                // not a multiple of three or whose indices point past vertexCount, and the same
                // holds for SetTriangles below.
                _subMeshes = new[] { Copy(value) };
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { _normals = inNormals.ToArray(); }
        public void SetColors(List<Color32> inColors) { _colors = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { SetUVChannel(channel, uvs.ToArray()); }

        public void GetVertices(List<Vector3> result) { Fill(result, _vertices); }
        public void GetNormals(List<Vector3> result) { Fill(result, _normals); }
        public void GetTangents(List<Vector4> result) { Fill(result, _tangents); }
        public void GetColors(List<Color32> result) { Fill(result, _colors); }
        public void GetUVs(int channel, List<Vector2> result) { Fill(result, _uvs[channel] ?? new Vector2[0]); }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) { SetTriangles(triangles.ToArray(), submesh, calculateBounds); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh >= _subMeshes.Length) subMeshCount = submesh + 1;
            int[][] subs = (int[][])_subMeshes.Clone();
            subs[submesh] = Copy(triangles);
            _subMeshes = subs;
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) { return Copy(_subMeshes[submesh]); }
        public void GetTriangles(List<int> result, int submesh) { Fill(result, _subMeshes[submesh]); }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        // Area-weighted face normals summed per vertex (split vertices stay split, as in Unity).
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[_vertices.Length];
            foreach (int[] sub in _subMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0]; _colors = new Color32[0];
            _uvs = new Vector2[8][]; _subMeshes = new[] { new int[0] }; _boneWeights = new BoneWeight[0];
        }

        /// <summary>
        /// Empty body: in Unity this is only a hint that the mesh's graphics buffers will be
        /// updated often, and this stub has no buffers.
        /// </summary>
        public void MarkDynamic() {}

        private void SetUVChannel(int channel, Vector2[] values)
        {
            Vector2[][] uvs = (Vector2[][])_uvs.Clone();
            uvs[channel] = values;
            _uvs = uvs;
        }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        private static void Fill<T>(List<T> list, T[] a) { list.Clear(); list.AddRange(a); }

        // Meshes (and materials) that a component instanced for itself, like Unity's per-renderer instances.
        internal static readonly ConditionalWeakTable<Object, Component> instanceOwners = new ConditionalWeakTable<Object, Component>();

        internal static bool IsOwnedBy(Object asset, Component owner)
        {
            Component c;
            return asset != null && instanceOwners.TryGetValue(asset, out c) && ReferenceEquals(c, owner);
        }

        // A copy with the same data (what Object.Instantiate(mesh) and BakeMesh need).
        internal Mesh Clone()
        {
            Mesh copy = new Mesh();
            copy.CopyFrom(this);
            copy.name = name;
            return copy;
        }

        internal void CopyFrom(Mesh m)
        {
            _vertices = m._vertices; _normals = m._normals; _tangents = m._tangents; _colors = m._colors; _uvs = m._uvs;
            _subMeshes = m._subMeshes; _bindposes = m._bindposes; _boneWeights = m._boneWeights; bounds = m.bounds;
        }

        internal Mesh CloneFor(Component owner)
        {
            Mesh copy = Clone();
            copy.name = name + " Instance";
            instanceOwners.AddOrUpdate(copy, owner);
            return copy;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // First read gives this filter its own copy of the shared mesh, as Unity does.
        public Mesh mesh
        {
            get
            {
                // With sharedMesh null this returns null, whereas Unity's mesh getter creates and
                // assigns a new mesh when none is set.
                if (sharedMesh != null && !Mesh.IsOwnedBy(sharedMesh, this)) sharedMesh = sharedMesh.CloneFor(this);
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
