// Stand-in for Unity's textures and sprites: Texture2D and RenderTexture hold real pixel buffers; EncodeToPNG writes a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        // Row-major from the bottom row up, like Unity's GetPixels.
        internal Color32[] pixels = new Color32[0];
        internal int texWidth, texHeight;

        public int width { get { return texWidth; } }
        public int height { get { return texHeight; } }
        /// <summary>
        /// Stored only: no sampling in this stub reads filterMode, so a Blit through CopyScaled is
        /// always nearest-neighbour, whereas Unity filters according to this setting.
        /// </summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Allocate(int w, int h)
        {
            texWidth = w;
            texHeight = h;
            pixels = new Color32[w * h];
        }

        internal void Fill(Color32 c)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }

        // Nearest-neighbour copy of src scaled onto this texture (Graphics.Blit).
        internal void CopyScaled(Texture src)
        {
            if (src.texWidth == 0 || src.texHeight == 0) return;
            for (int y = 0; y < texHeight; y++)
                for (int x = 0; x < texWidth; x++)
                    pixels[y * texWidth + x] = src.pixels[(y * src.texHeight / texHeight) * src.texWidth + x * src.texWidth / texWidth];
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

        /// <summary>
        /// mipChain is ignored and only the full-size level exists, unlike Unity, which allocates a
        /// mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        /// <summary>
        /// Empty here because every read and copy uses the pixel array directly. In Unity, Apply
        /// uploads the CPU-side pixels to the GPU so that rendering sees them.
        /// </summary>
        public void Apply() {}

        // Copies from the active render target (RenderTexture.active, or the screen when null); source rect origin bottom-left.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Texture target = RenderTexture.Target(RenderTexture.active);
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x, ty = destY + y, rx = sx + x, ry = sy + y;
                    if (tx < 0 || ty < 0 || tx >= texWidth || ty >= texHeight) continue;
                    if (rx < 0 || ry < 0 || rx >= target.texWidth || ry >= target.texHeight) continue;
                    pixels[ty * texWidth + tx] = Store(target.pixels[ry * target.texWidth + rx]);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            byte[] raw = new byte[texHeight * (1 + texWidth * channels)];
            int o = 0;
            for (int row = texHeight - 1; row >= 0; row--)
            {
                raw[o++] = 0;
                for (int x = 0; x < texWidth; x++)
                {
                    Color32 c = pixels[row * texWidth + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            MemoryStream zipped = new MemoryStream();
            using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)texWidth);
            WriteBigEndian(header, 4, (uint)texHeight);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zipped.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private int Index(int x, int y)
        {
            // Default wrap is Repeat in Unity; Clamp clamps.
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, texWidth - 1);
                y = Mathf.Clamp(y, 0, texHeight - 1);
            }
            else
            {
                x = ((x % texWidth) + texWidth) % texWidth;
                y = ((y % texHeight) + texHeight) % texHeight;
            }
            return y * texWidth + x;
        }

        private Color32 Store(Color32 c)
        {
            if (format == TextureFormat.RGB24) c.a = 255;
            else if (format == TextureFormat.Alpha8) { c.r = 255; c.g = 255; c.b = 255; }
            return c;
        }

        private static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        private static uint[] s_crcTable;

        private static uint Crc32(byte[] data, int start, int count, uint crc)
        {
            if (s_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_crcTable = table;
            }
            for (int i = start; i < start + count; i++) crc = s_crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture s_screen;

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        /// <summary>
        /// Stored only: pixels are always 8-bit RGBA Color32 and no depth buffer exists, whatever
        /// format or depth say.
        /// </summary>
        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            texWidth = width;
            texHeight = height;
            this.depth = depth;
            this.format = format;
        }

        public bool IsCreated() { return pixels.Length == texWidth * texHeight && pixels.Length > 0; }

        public bool Create()
        {
            if (!IsCreated()) Allocate(texWidth, texHeight);
            return true;
        }

        public void Release() { pixels = new Color32[0]; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // Each call allocates a fresh texture, and ReleaseTemporary only frees its pixels.
            // Unity instead reuses pooled textures of matching size and format.
            RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp) active = null;
            temp.Release();
        }

        // The back buffer that cameras without a target texture draw into, sized like the Screen.
        internal static RenderTexture ScreenBuffer()
        {
            int w = UnityEngine.Screen.width, h = UnityEngine.Screen.height;
            if (s_screen == null || s_screen.texWidth != w || s_screen.texHeight != h) s_screen = GetTemporary(w, h, 24);
            return s_screen;
        }

        // The render target a draw call writes to: the texture, created on first use, or the screen.
        internal static Texture Target(RenderTexture rt)
        {
            if (rt == null) return ScreenBuffer();
            rt.Create();
            return rt;
        }
    }

    public sealed class Sprite : Object
    {
        private bool _hasPhysicsShape;

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4), bool generateFallbackPhysicsShape = false)
        {
            // extrude, meshType and border are ignored, so no sprite mesh or nine-slice data is
            // built from them as Unity would.
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
            Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            s.bounds = new Bounds(center, size);
            s._hasPhysicsShape = generateFallbackPhysicsShape;
            return s;
        }

        // Without an outline tracer the generated physics shape is the sprite rect outline, in sprite units around the pivot.
        public int GetPhysicsShapeCount() { return _hasPhysicsShape ? 1 : 0; }

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            if (shapeIdx < 0 || shapeIdx >= GetPhysicsShapeCount()) throw new IndexOutOfRangeException("shapeIdx");
            Vector3 min = bounds.min, max = bounds.max;
            physicsShape.Clear();
            physicsShape.Add(new Vector2(min.x, max.y));
            physicsShape.Add(new Vector2(min.x, min.y));
            physicsShape.Add(new Vector2(max.x, min.y));
            physicsShape.Add(new Vector2(max.x, max.y));
            return physicsShape.Count;
        }
    }
}
