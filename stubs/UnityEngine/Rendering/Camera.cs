// Stand-in for Unity's Camera (real projection math, Unity conventions), GL and Graphics (state-only; draw calls are no-ops).
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private float m_Aspect = -1f;
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private bool m_AllowMSAA = true;
        [SerializeField] private RenderTexture m_TargetTexture;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public bool allowMSAA { get { return m_AllowMSAA; } set { m_AllowMSAA = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        // The pixel size of the target (texture or screen) times the normalized viewport rect.
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // OpenGL-style projection, as Unity's Camera.projectionMatrix.
        public Matrix4x4 projectionMatrix
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                float n = m_NearClipPlane, f = m_FarClipPlane;
                if (m_Orthographic)
                {
                    m.m00 = 1f / (m_OrthographicSize * aspect);
                    m.m11 = 1f / m_OrthographicSize;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                }
                else
                {
                    float cot = 1f / Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = cot / aspect;
                    m.m11 = cot;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        // View space looks down -Z (the camera's forward is +Z in world): Z is flipped, scale is ignored.
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // x, y in viewport units (0..1 over the camera rect), z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 inverseProjection = projectionMatrix.inverse;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            Vector4 near = inverseProjection * new Vector4(nx, ny, -1f, 1f);
            Vector4 far = inverseProjection * new Vector4(nx, ny, 1f, 1f);
            Vector3 a = new Vector3(near.x, near.y, near.z) / near.w;
            Vector3 b = new Vector3(far.x, far.y, far.z) / far.w;
            float t = (-position.z - a.z) / (b.z - a.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(a + (b - a) * t);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        // Starts on the near plane and points away from the camera through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, m_FarClipPlane));
            return new Ray(origin, (far - origin).normalized);
        }

        // Nothing is drawn: a colour clear fills the target (texture or screen) with the background colour.
        public void Render()
        {
            Texture target = RenderTexture.Target(m_TargetTexture);
            // A Skybox clear also fills the target with the background colour here, where Unity
            // draws the skybox.
            if (m_ClearFlags == CameraClearFlags.SolidColor || m_ClearFlags == CameraClearFlags.Skybox) target.Fill(m_BackgroundColor);
        }

        /// <summary>
        /// The shader and replacement tag are ignored, so this only clears as Render does, while
        /// Unity renders the scene with the replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { Render(); }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() {}
        public static void PopMatrix() {}
        public static void LoadPixelMatrix() {}
        public static void Viewport(Rect pixelRect) {}
        public static void Begin(int mode) {}
        public static void End() {}
        public static void Vertex3(float x, float y, float z) {}

        // Clears the active render target (or the screen) to the colour.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            // clearDepth and depth are ignored because only colour is kept, while Unity's GL.Clear
            // also clears the depth buffer when clearDepth is true.
            if (clearColor) RenderTexture.Target(RenderTexture.active).Fill(backgroundColor);
        }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) {}
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex = 0,
            MaterialPropertyBlock properties = null) {}

        // Copies the source pixels (scaled, nearest) to dest, or to the screen when dest is null; the material is not run.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture.active = dest;
            RenderTexture.Target(dest).CopyScaled(source);
        }
    }
}
