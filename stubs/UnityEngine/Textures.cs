// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite: real pixels (PNG/JPG through the Stb packages), nothing drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, RGBAHalf = 17, RGBAFloat = 20 }

    public class Texture : Object
    {
        /// <summary>Row by row from the bottom-left, as Unity orders them.</summary>
        internal Color32[] pixels;
        protected int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        internal void EnsurePixels() { if (pixels == null || pixels.Length != w * h) pixels = new Color32[w * h]; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat; EnsurePixels();
        }

        public TextureFormat format { get; private set; }

        public static Texture2D whiteTexture
        {
            // Each read builds a new 4x4 white texture, while Unity hands back one shared built-in
            // texture.
            get { var t = new Texture2D(4, 4) { name = "UnityWhite" }; for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = new Color32(255, 255, 255, 255); return t; }
        }
        /// <summary>
        /// Coordinates outside the texture are dropped here; Unity clamps or repeats them according
        /// to the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
        public Color[] GetPixels() => Array.ConvertAll(pixels, c => (Color)c);
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i];
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        /// <summary>Reallocates the pixels (blank), as Unity's Resize does without resampling.</summary>
        public bool Resize(int width, int height) { w = width; h = height; pixels = new Color32[w * h]; return true; }

        /// <summary>Reads from RenderTexture.active: blank unless something (Graphics.Blit) put pixels there.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color32 c = rt != null && rt.pixels != null && sx < rt.width && sy < rt.height ? rt.pixels[sy * rt.width + sx] : new Color32(0, 0, 0, 255);
                    SetPixel(destX + x, destY + y, c);
                }
        }

        /// <summary>Decodes PNG or JPG bytes: PNG gives ARGB32, JPG gives RGB24, as Unity does.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable, unlike Unity, which then drops
        /// the CPU copy.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            w = img.Width; h = img.Height;
            bool png = data.Length > 3 && data[0] == 0x89 && data[1] == (byte)'P';
            format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int s = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], png ? img.Data[s + 3] : (byte)255);
                }
            return true;
        }

        public byte[] EncodeToPNG() => Encode(png: true, 0);
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality) => Encode(png: false, quality);

        byte[] Encode(bool png, int quality)
        {
            var raw = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    int d = ((h - 1 - y) * w + x) * 4;
                    raw[d] = c.r; raw[d + 1] = c.g; raw[d + 2] = c.b; raw[d + 3] = c.a;
                }
            using (var ms = new MemoryStream())
            {
                var writer = new StbImageWriteSharp.ImageWriter();
                if (png) writer.WritePng(raw, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                else writer.WriteJpg(raw, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
        public int depth { get; set; }
        /// <summary>The render target ReadPixels reads from.</summary>
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels, from the rect's bottom-left, as Unity gives it.</summary>
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// pixelsPerUnit is ignored here; Unity uses it to set the sprite's size in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
    }
}
