// Stand-in for Unity's rendering objects (Camera, Renderer, Material, Shader, Light, ReflectionProbe, Render/QualitySettings, Graphics): values held, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public class Camera : Behaviour
    {
        Matrix4x4? projection;
        float? fixedAspect;

        /// <summary>The first enabled camera tagged MainCamera, as Unity finds it.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => fixedAspect ?? (float)pixelWidth / pixelHeight; set => fixedAspect = value; }

        /// <summary>Built from field of view, aspect and clip planes until a script sets its own.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => projection = value;
        }

        /// <summary>Renders nothing: the stand-in draws no pixels.</summary>
        public void Render() { }

        /// <summary>The ray from the camera through a screen point (pixels), from the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / pixelWidth * 2f - 1f, ny = pos.y / pixelHeight * 2f - 1f;
            Transform t = transform;
            if (orthographic)
            {
                Vector3 o = t.position + t.right * (nx * orthographicSize * aspect) + t.up * (ny * orthographicSize) + t.forward * nearClipPlane;
                return new Ray(o, t.forward);
            }
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            Vector3 dir = t.rotation * new Vector3(nx * tan * aspect, ny * tan, 1f);
            return new Ray(t.position + dir * nearClipPlane, dir);
        }

        /// <summary>A world point in pixels from the bottom-left, z its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * local.z;
            if (Mathf.Approximately(halfH, 0f)) return new Vector3(0f, 0f, local.z);
            float nx = local.x / (halfH * aspect), ny = local.y / halfH;
            return new Vector3((nx + 1f) / 2f * pixelWidth, (ny + 1f) / 2f * pixelHeight, local.z);
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] readonly HashSet<Material> own = new HashSet<Material>();  // the copies this renderer made (a clone makes its own)

        public bool enabled { get; set; } = true;
        public Bounds bounds { get => boundsHeld ?? new Bounds(transform.position, Vector3.zero); set => boundsHeld = value; }
        Bounds? boundsHeld;

        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])(value ?? new Material[0]).Clone(); }

        /// <summary>This renderer's own copies of its materials, made on first use, as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                    if (shared[i] != null && !own.Contains(shared[i]))
                    {
                        shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                        own.Add(shared[i]);
                    }
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value;
        }
        public Material material { get { var m = materials; return m.Length > 0 ? m[0] : null; } set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public float velocityScale { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out object value) && value is float f ? f : 0f;
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    public class ReflectionProbe : Behaviour
    {
        static int renders;
        /// <summary>Renders nothing; answers a new render id as Unity does.</summary>
        public int RenderProbe() => ++renders;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index is stored. In Unity this call also switches shadow distance, shadows and
        /// the other quality settings to the values of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index) => level = index;
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
    }

    public static class Graphics
    {
        /// <summary>
        /// The material and pass are ignored, and pixels are copied by nearest sampling, scaled to
        /// the destination size. Unity instead draws the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (dest == null || source == null || source.pixels == null) return;
            dest.EnsurePixels();
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }
    }
}
