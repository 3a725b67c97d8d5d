// Stand-in for VacuumShaders' TextureResizePro (VacuumShaders.TextureExtensions): bilinear resampling of a texture's pixels.
using UnityEngine;

namespace VacuumShaders.TextureExtensions
{
    public static class TextureResizePro
    {
        /// <summary>Writes a new texture of width x height, resampled bilinearly from source, in the source's format.</summary>
        public static void ResizePro(Texture2D source, int width, int height, out Texture2D result, bool mipmap)
        {
            result = new Texture2D(width, height, source.format, mipmap);
            result.SetPixels(Resample(source, width, height));
            result.Apply();
        }

        /// <summary>Resizes the texture in place to width x height, resampling its pixels bilinearly.</summary>
        public static void ResizePro(this Texture2D texture, int width, int height, bool mipmap)
        {
            Color[] pixels = Resample(texture, width, height);
            texture.Resize(width, height);
            texture.SetPixels(pixels);
            texture.Apply(mipmap);
        }

        static Color[] Resample(Texture2D source, int width, int height)
        {
            Color[] src = source.GetPixels();
            int sw = source.width, sh = source.height;
            var dst = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                float fy = Mathf.Clamp((y + 0.5f) * sh / height - 0.5f, 0f, sh - 1);
                int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, sh - 1);
                float ty = fy - y0;
                for (int x = 0; x < width; x++)
                {
                    float fx = Mathf.Clamp((x + 0.5f) * sw / width - 0.5f, 0f, sw - 1);
                    int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, sw - 1);
                    float tx = fx - x0;
                    Color top = Mix(src[y0 * sw + x0], src[y0 * sw + x1], tx);
                    Color bottom = Mix(src[y1 * sw + x0], src[y1 * sw + x1], tx);
                    dst[y * width + x] = Mix(top, bottom, ty);
                }
            }
            return dst;
        }

        static Color Mix(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }
}
