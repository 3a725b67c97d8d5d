// Stand-in for the engine's imported assets: fills Resources' hooks with decoded images and blank placeholders for art the project doesn't hold.
using System;
using System.IO;

namespace UnityEngine
{
    internal static class Placeholders
    {
        /// <summary>Runs once when the stand-in assembly loads, before any Resources.Load.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            Resources.ImageFactory = (bytes, path) => { var t = new Texture2D(2, 2); return t.LoadImage(bytes) ? t : null; };
            Resources.PlaceholderFactory = Make;
        }

        /// <summary>A blank object of the asked art type; for an untyped load, a texture under Textures/ (or an "image" name; the render texture Textures/CamTex) and a clip under Sounds/.</summary>
        static Object Make(Type type, string path)
        {
            string name = Path.GetFileName(path);
            string folder = path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : "";
            if (type == typeof(Object))
            {
                string lower = name.ToLowerInvariant();
                if (path == "Textures/CamTex") type = typeof(RenderTexture);
                else if (folder == "Textures" || lower.Contains("image")) type = typeof(Texture2D);
                else if (folder == "Sounds") type = typeof(AudioClip);
                else return null;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture)) return Blank(name);
            if (type == typeof(Sprite)) { var t = Blank(name); var s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
            if (type == typeof(AudioClip)) return AudioClip.Placeholder(name);
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (type == typeof(RenderTexture)) return new RenderTexture(256, 256, 16) { name = name };
            return null;
        }

        static Texture2D Blank(string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = new Color32(255, 255, 255, 255);
            return t;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's module-initializer marker, which netstandard2.0 lacks.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
