// Stand-in for Unity's Material, MaterialPropertyBlock, Shader and ShaderVariantCollection: properties are stored, nothing is drawn.
using System.Collections.Generic;
namespace UnityEngine
{
    // The value store shared by Material and MaterialPropertyBlock; colours are kept as vectors like Unity does.
    internal class PropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();

        internal void CopyFrom(PropertyStore other)
        {
            floats.Clear(); vectors.Clear(); textures.Clear(); matrices.Clear();
            foreach (var p in other.floats) floats[p.Key] = p.Value;
            foreach (var p in other.vectors) vectors[p.Key] = p.Value;
            foreach (var p in other.textures) textures[p.Key] = p.Value;
            foreach (var p in other.matrices) matrices[p.Key] = p.Value;
        }

        internal bool Has(int id)
        {
            return floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id) || matrices.ContainsKey(id);
        }

        internal static Vector4 ToVector(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
        internal static Color ToColor(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly PropertyStore s_globals = new PropertyStore();

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }

        // No shader sources exist here: any name gives a plain shader carrying that name.
        public static Shader Find(string name)
        {
            // Unity returns null when no shader of that name is found; this stub never does, so a
            // null check on the result of Find always takes the found path.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }

        public static void SetGlobalColor(int nameID, Color value) { s_globals.vectors[nameID] = PropertyStore.ToVector(value); }
        public static void SetGlobalColor(string name, Color value) { SetGlobalColor(PropertyToID(name), value); }
    }

    public class ShaderVariantCollection : Object
    {
        /// <summary>
        /// Empty body: Unity prewarms every shader variant in the collection here, while this stub
        /// does nothing.
        /// </summary>
        public void WarmUp() {}
    }

    public class Material : Object
    {
        internal readonly PropertyStore store = new PropertyStore();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private readonly Dictionary<int, Vector4> _textureST = new Dictionary<int, Vector4>();
        private int _renderQueue = -1;
        private static readonly int s_color = Shader.PropertyToID("_Color");
        private static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            store.CopyFrom(source.store);
            _keywords.UnionWith(source._keywords);
            foreach (var p in source._textureST) _textureST[p.Key] = p.Value;
            _renderQueue = source._renderQueue;
        }

        // -1 means "the shader's queue"; a plain shader sits in the Geometry queue (2000).
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : 2000; }
            set { _renderQueue = value; }
        }

        public Color color { get { return GetColor(s_color); } set { SetColor(s_color, value); } }
        public Texture mainTexture { get { return GetTexture(s_mainTex); } set { SetTexture(s_mainTex, value); } }
        public Vector2 mainTextureOffset
        {
            get { Vector4 st = GetST(s_mainTex); return new Vector2(st.z, st.w); }
            set { SetTextureOffset(s_mainTex, value); }
        }
        public Vector2 mainTextureScale
        {
            get { Vector4 st = GetST(s_mainTex); return new Vector2(st.x, st.y); }
            set { SetTextureScale(s_mainTex, value); }
        }

        public void SetFloat(int nameID, float value) { store.floats[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { float v; store.floats.TryGetValue(nameID, out v); return v; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(int nameID, Color value) { store.vectors[nameID] = PropertyStore.ToVector(value); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public Color GetColor(int nameID) { return PropertyStore.ToColor(GetVector(nameID)); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public void SetVector(int nameID, Vector4 value) { store.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public Vector4 GetVector(int nameID) { Vector4 v; store.vectors.TryGetValue(nameID, out v); return v; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public void SetTexture(int nameID, Texture value) { store.textures[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(int nameID) { Texture t; store.textures.TryGetValue(nameID, out t); return t; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public void SetMatrix(int nameID, Matrix4x4 value) { store.matrices[nameID] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(name), value); }

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            Vector4 st = GetST(nameID);
            _textureST[nameID] = new Vector4(st.x, st.y, value.x, value.y);
        }
        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }

        public void SetTextureScale(int nameID, Vector2 value)
        {
            Vector4 st = GetST(nameID);
            _textureST[nameID] = new Vector4(value.x, value.y, st.z, st.w);
        }

        private Vector4 GetST(int nameID)
        {
            Vector4 st;
            return _textureST.TryGetValue(nameID, out st) ? st : new Vector4(1f, 1f, 0f, 0f);
        }

        // Without shader sources a material "has" the properties that were set on it (or on the material it was copied from).
        public bool HasProperty(int nameID) { return store.Has(nameID) || _textureST.ContainsKey(nameID); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }

        /// <summary>
        /// Always true and nothing is activated; in Unity SetPass makes the given pass current for
        /// immediate-mode drawing and can return false when that pass should not be rendered.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore store = new PropertyStore();

        public void SetFloat(int nameID, float value) { store.floats[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { float v; store.floats.TryGetValue(nameID, out v); return v; }
        public void SetColor(int nameID, Color value) { store.vectors[nameID] = PropertyStore.ToVector(value); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public Color GetColor(int nameID) { Vector4 v; store.vectors.TryGetValue(nameID, out v); return PropertyStore.ToColor(v); }
    }
}
