// Stand-in for Unity's Renderer family: state (enabled, materials, property block) and real world bounds; nothing is drawn.
using System.Collections.Generic;
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private PropertyStore _propertyBlock;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Unity reports whether any camera currently sees the renderer, but this stub only checks
        /// that it is enabled and that its object is active in the hierarchy, so it can be true
        /// while off-screen or with no camera at all.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        // First read gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (m_Material != null && !Mesh.IsOwnedBy(m_Material, this))
                {
                    Material copy = new Material(m_Material);
                    copy.name = m_Material.name + " (Instance)";
                    Mesh.instanceOwners.AddOrUpdate(copy, this);
                    m_Material = copy;
                }
                return m_Material;
            }
            set { m_Material = value; }
        }

        // The values are copied, as in Unity; null clears the block.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                _propertyBlock = null;
                return;
            }
            _propertyBlock = new PropertyStore();
            _propertyBlock.CopyFrom(properties.store);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (_propertyBlock != null) dest.store.CopyFrom(_propertyBlock);
            else dest.store.CopyFrom(new PropertyStore());
        }

        // World-space box around the local bounds; a renderer without geometry gives a zero-size box at its position.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!GetLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = local.extents;
                Vector3 worldExtents = new Vector3(
                    Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                    Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                    Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
                return new Bounds(m.MultiplyPoint3x4(local.center), worldExtents * 2f);
            }
        }

        internal virtual bool GetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool GetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            local = mesh != null ? mesh.bounds : default(Bounds);
            return mesh != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        private readonly Dictionary<int, float> _blendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Transform[] bones { get { return (Transform[])m_Bones.Clone(); } set { m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; } }

        public void SetBlendShapeWeight(int index, float value) { _blendShapeWeights[index] = value; }

        // Skins the shared mesh with the current bone poses into `mesh`, in this renderer's space without its scale.
        // A mesh without bone weights (or a renderer without bones) is copied unchanged. Blend shapes are not modelled.
        public void BakeMesh(Mesh mesh)
        {
            if (m_Mesh == null) return;
            mesh.CopyFrom(m_Mesh);
            BoneWeight[] weights = m_Mesh.boneWeights;
            Vector3[] verts = m_Mesh.vertices;
            if (m_Bones.Length == 0 || weights.Length != verts.Length) return;
            Vector3[] normals = m_Mesh.normals;
            Matrix4x4[] bindposes = m_Mesh.bindposes;
            Matrix4x4[] skin = new Matrix4x4[m_Bones.Length];
            for (int i = 0; i < skin.Length; i++)
            {
                Matrix4x4 bind = i < bindposes.Length ? bindposes[i] : Matrix4x4.identity;
                skin[i] = m_Bones[i] != null ? m_Bones[i].localToWorldMatrix * bind : bind;
            }
            Matrix4x4 toLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            for (int v = 0; v < verts.Length; v++)
            {
                BoneWeight w = weights[v];
                Vector3 p = verts[v];
                Vector3 world = skin[w.boneIndex0].MultiplyPoint3x4(p) * w.weight0 + skin[w.boneIndex1].MultiplyPoint3x4(p) * w.weight1
                    + skin[w.boneIndex2].MultiplyPoint3x4(p) * w.weight2 + skin[w.boneIndex3].MultiplyPoint3x4(p) * w.weight3;
                verts[v] = toLocal.MultiplyPoint3x4(world);
                if (v < normals.Length)
                {
                    Vector3 n = normals[v];
                    Vector3 wn = skin[w.boneIndex0].MultiplyVector(n) * w.weight0 + skin[w.boneIndex1].MultiplyVector(n) * w.weight1
                        + skin[w.boneIndex2].MultiplyVector(n) * w.weight2 + skin[w.boneIndex3].MultiplyVector(n) * w.weight3;
                    normals[v] = toLocal.MultiplyVector(wn).normalized;
                }
            }
            mesh.vertices = verts;
            mesh.normals = normals;
            mesh.RecalculateBounds();
        }

        internal override bool GetLocalBounds(out Bounds local)
        {
            // The box comes from the shared mesh's stored bounds, so moving the bones never
            // changes it. In Unity, a skinned renderer's bounds follow its own local bounds rather
            // than the mesh's.
            local = m_Mesh != null ? m_Mesh.bounds : default(Bounds);
            return m_Mesh != null;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        internal override bool GetLocalBounds(out Bounds local)
        {
            local = m_Sprite != null ? m_Sprite.bounds : default(Bounds);
            return m_Sprite != null;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] p = new Vector3[value];
                System.Array.Copy(m_Positions, p, Mathf.Min(value, m_Positions.Length));
                m_Positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            Vector3[] p = (Vector3[])m_Positions.Clone();
            p[index] = position;
            m_Positions = p;
        }

        public Vector3 GetPosition(int index) { return m_Positions[index]; }

        // Like Unity, only the first positionCount entries are used.
        public void SetPositions(Vector3[] positions)
        {
            Vector3[] p = (Vector3[])m_Positions.Clone();
            System.Array.Copy(positions, p, Mathf.Min(positions.Length, p.Length));
            m_Positions = p;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] private float m_Time = 5f;
        [SerializeField] private float m_WidthMultiplier = 1f;

        /// <summary>
        /// Both values are only stored. No trail is ever built, so changing them affects nothing
        /// else, whereas Unity uses them to age and size the trail.
        /// </summary>
        public float time { get { return m_Time; } set { m_Time = value; } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }

        // No trail points are recorded, so there is nothing to remove.
        public void Clear() {}
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [SerializeField] private Material m_TrailMaterial;
        [SerializeField] private Mesh[] m_Meshes = new Mesh[0];

        public Material trailMaterial { get { return m_TrailMaterial; } set { m_TrailMaterial = value; } }

        public void SetMeshes(Mesh[] meshes) { SetMeshes(meshes, meshes.Length); }

        public void SetMeshes(Mesh[] meshes, int size)
        {
            Mesh[] m = new Mesh[size];
            System.Array.Copy(meshes, m, size);
            m_Meshes = m;
        }
    }
}
