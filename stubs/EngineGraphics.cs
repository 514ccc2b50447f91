// Stand-in for the Unity engine: textures with real pixels (rows from the bottom), sprites, renderers,
// cameras and a plain renderer. The renderer clears to the background colour, draws the visible
// sprites in sorting order (nearest pixel) and draws each character of a camera canvas' Text as a
// filled block. Materials and shaders have no effect.
using System;
using System.IO;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep their pixels in a managed array that reads and writes touch directly, and a
    /// camera render or a Blit only stores a fill action on the target RenderTexture; that action
    /// runs the first time the target's Pixels are read, so ReadPixels sees the last draw queued
    /// before it, and a queued draw that is replaced before any read never runs.
    /// </summary>
    public enum TextureFormat { ARGB32, RGB24, RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored in this stub and no mip levels are built, while Unity
        /// allocates a mip chain for the texture when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Reinitialize(width, height);
        }

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Apply does nothing in this stub because drawing reads the pixel array directly; in Unity
        /// it uploads the changed pixels to the GPU, and rendering before it shows the old ones.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        internal Color32[] Raw { get { return pixels; } }

        /// <summary>Copies a block of the active RenderTexture to (destX, destY) of this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active RenderTexture");
            var from = rt.Pixels;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int rx = sx + x, ry = sy + y, tx = destX + x, ty = destY + y;
                    if (rx < 0 || ry < 0 || rx >= rt.width || ry >= rt.height || tx >= width || ty >= height) continue;
                    pixels[ty * width + tx] = from[ry * rt.width + rx];
                }
        }

        /// <summary>Encodes as PNG (handed on to StbImageWriteSharp).</summary>
        public byte[] EncodeToPNG()
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    bytes[i] = p.r; bytes[i + 1] = p.g; bytes[i + 2] = p.b; bytes[i + 3] = p.a;
                }
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(bytes, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>Loads a PNG or JPEG (handed on to StbImageSharp); false when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Reinitialize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }
    }

    /// <summary>A render target; what a camera or a Blit puts in it is made when its pixels are first read.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        Color32[] data;
        internal Action<Color32[]> fill;

        /// <summary>
        /// The depth argument is ignored in this stub; Unity allocates a depth buffer with that
        /// many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        internal Color32[] Pixels
        {
            get
            {
                data = data ?? new Color32[width * height];
                var pending = fill;
                fill = null;
                pending?.Invoke(data);
                return data;
            }
        }
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest (null: the screen, which keeps nothing here).</summary>
        public static void Blit(RenderTexture source, RenderTexture dest)
        {
            if (dest != null && source != null) dest.fill = data => Array.Copy(source.Pixels, data, Math.Min(data.Length, source.Pixels.Length));
        }

        /// <summary>The material's shader does not run in this stand-in: a plain copy.</summary>
        public static void Blit(RenderTexture source, RenderTexture dest, Material material) { Blit(source, dest); }

        public static void CopyTexture(Texture2D src, Texture2D dst) { Array.Copy(src.Raw, dst.Raw, Math.Min(src.Raw.Length, dst.Raw.Length)); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        internal Vector2 normalizedPivot;

        /// <summary>pivot is normalized: (0.5, 0.5) is the centre.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }

        /// <summary>The sprite's rectangle in local units: min and max corners.</summary>
        internal Vector2 LocalMin { get { return new Vector2(-normalizedPivot.x * rect.width, -normalizedPivot.y * rect.height) / pixelsPerUnit; } }
        internal Vector2 LocalMax { get { return LocalMin + new Vector2(rect.width, rect.height) / pixelsPerUnit; } }
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public int sortingOrder;
        public bool flipX;
        public Color color = Color.white;
    }

    /// <summary>Kept as plain values; line renderers are not drawn.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This flag is never read in this stub, so every camera maps points and draws as an
        /// orthographic one, whereas Unity uses a perspective projection when it is false.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor = Color.black;
        public RenderTexture targetTexture;
        public int cullingMask = -1;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return EngineLoop.Objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
                    .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float UnitsPerPixel { get { return 2f * orthographicSize / pixelHeight; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - pixelWidth * 0.5f) * UnitsPerPixel, c.y + (p.y - pixelHeight * 0.5f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + pixelWidth * 0.5f, (p.y - c.y) / UnitsPerPixel + pixelHeight * 0.5f, p.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 origin = ScreenToWorldPoint(p);
            return new Ray(new Vector3(origin.x, origin.y, transform.position.z), new Vector3(0f, 0f, 1f));
        }

        /// <summary>Renders into targetTexture (the screen when none).</summary>
        public void Render()
        {
            // With no targetTexture nothing is drawn in this stub, whereas Unity renders the
            // camera to the screen.
            if (targetTexture != null) RenderLater(targetTexture);
        }

        internal void RenderLater(RenderTexture target)
        {
            target.fill = data => Draw(data, target.width, target.height);
        }

        void Draw(Color32[] data, int w, int h)
        {
            Array.Fill(data, (Color32)backgroundColor);
            var sprites = EngineLoop.Objects.Where(o => o.activeInHierarchy && (cullingMask & (1 << o.layer)) != 0)
                .Select(o => o.GetComponent<SpriteRenderer>())
                .Where(r => r != null && r.enabled && r.sprite != null)
                .OrderBy(r => r.sortingOrder).ToList();
            foreach (var renderer in sprites) DrawSprite(renderer, data, w, h);
            foreach (var text in EngineLoop.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Text>()))
            {
                if (text != null && text.enabled && text.canvas != null && text.canvas.worldCamera == this) DrawText(text, data, w, h);
            }
        }

        void DrawSprite(SpriteRenderer renderer, Color32[] data, int w, int h)
        {
            var sprite = renderer.sprite;
            var toWorld = renderer.transform.localToWorldMatrix;
            var toLocal = toWorld.inverse;
            Vector2 min = sprite.LocalMin, max = sprite.LocalMax;
            float sx0 = float.MaxValue, sy0 = float.MaxValue, sx1 = float.MinValue, sy1 = float.MinValue;
            foreach (var corner in new[] { min, max, new Vector2(min.x, max.y), new Vector2(max.x, min.y) })
            {
                Vector3 s = WorldToScreenPoint(toWorld.MultiplyPoint3x4(corner));
                sx0 = Mathf.Min(sx0, s.x); sy0 = Mathf.Min(sy0, s.y); sx1 = Mathf.Max(sx1, s.x); sy1 = Mathf.Max(sy1, s.y);
            }
            var tex = sprite.texture.Raw;
            int tw = sprite.texture.width;
            Color tint = renderer.color;
            for (int y = Math.Max(0, (int)sy0); y < Math.Min(h, (int)Math.Ceiling(sy1)); y++)
                for (int x = Math.Max(0, (int)sx0); x < Math.Min(w, (int)Math.Ceiling(sx1)); x++)
                {
                    Vector2 local = toLocal.MultiplyPoint3x4(ScreenToWorldPoint(new Vector3(x + 0.5f, y + 0.5f, 0f)));
                    float u = (local.x - min.x) / (max.x - min.x), v = (local.y - min.y) / (max.y - min.y);
                    if (u < 0f || u >= 1f || v < 0f || v >= 1f) continue;
                    if (renderer.flipX) u = 1f - u - 1e-6f;
                    int px = (int)(sprite.rect.x + u * sprite.rect.width), py = (int)(sprite.rect.y + v * sprite.rect.height);
                    Blend(data, y * w + x, (Color)tex[py * tw + px] * tint);
                }
        }

        static void DrawText(Text text, Color32[] data, int w, int h)
        {
            var chars = text.text ?? "";
            float size = text.fontSize;
            float advance = size * 0.6f;
            Vector3 centre = text.rectTransform.position;
            float left = centre.x - chars.Length * advance * 0.5f;
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsWhiteSpace(chars[i])) continue;
                int x0 = (int)(left + i * advance), y0 = (int)(centre.y - size * 0.35f);
                for (int y = Math.Max(0, y0); y < Math.Min(h, y0 + (int)(size * 0.7f)); y++)
                    for (int x = Math.Max(0, x0); x < Math.Min(w, x0 + (int)(size * 0.5f)); x++) Blend(data, y * w + x, text.color);
            }
        }

        static void Blend(Color32[] data, int index, Color c)
        {
            Color under = data[index];
            float a = c.a + under.a * (1f - c.a);
            if (a <= 0f) return;
            data[index] = new Color((c.r * c.a + under.r * under.a * (1f - c.a)) / a, (c.g * c.a + under.g * under.a * (1f - c.a)) / a,
                (c.b * c.a + under.b * under.a * (1f - c.a)) / a, a);
        }
    }

    public class Canvas : Behaviour
    {
        public float referencePixelsPerUnit = 100f;
        public Camera worldCamera;
    }
}
