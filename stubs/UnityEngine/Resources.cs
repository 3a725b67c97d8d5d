// Stand-in for Unity's Resources: registered objects, files under <app dir>/Resources (text as TextAsset, .asset JSON as its ScriptableObject), blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> fromFiles = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".md" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        /// <summary>Stand-in only: makes a blank placeholder for an art path the project doesn't hold (requested type, path), or null when the path isn't art. Filled in by the rest of the engine stand-in.</summary>
        public static Func<Type, string, Object> PlaceholderFactory;
        /// <summary>Stand-in only: turns the bytes of a PNG/JPG file under Resources into a texture (filled in by the rest of the engine stand-in).</summary>
        public static Func<byte[], string, Object> ImageFactory;
        /// <summary>Stand-in only: the Resources folder read (default: Resources beside the running assembly).</summary>
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Stand-in only: places an object where a prefab or asset would stand under Resources. A root GameObject leaves the scene and becomes a prefab (its Instantiate copies are live).</summary>
        public static void Register(string path, Object obj)
        {
            if (obj is GameObject go) go.MakeAsset();
            registered[Normal(path)] = obj;
        }
        internal static IEnumerable<Object> RegisteredObjects() => registered.Values.Where(o => o != null);
        internal static void Reset() { registered.Clear(); fromFiles.Clear(); }

        static string Normal(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = Normal(path);
            if (registered.TryGetValue(path, out var obj) && obj != null && systemTypeInstance.IsInstanceOfType(obj)) return obj;
            obj = FromFile(path, systemTypeInstance);
            if (obj != null && systemTypeInstance.IsInstanceOfType(obj)) return obj;
            var placeholder = PlaceholderFactory?.Invoke(systemTypeInstance, path);
            if (placeholder != null && systemTypeInstance.IsInstanceOfType(placeholder))
            {
                fromFiles[path + "|" + systemTypeInstance.FullName] = placeholder;
                return placeholder;
            }
            return null;
        }

        static Object FromFile(string path, Type type)
        {
            if (fromFiles.TryGetValue(path, out var cached) && cached != null) return cached;
            if (fromFiles.TryGetValue(path + "|" + type.FullName, out cached) && cached != null) return cached;
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir)) return null;
            string baseName = Path.GetFileName(path);
            foreach (var file in Directory.GetFiles(dir))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(file), baseName, StringComparison.OrdinalIgnoreCase)) continue;
                string ext = Path.GetExtension(file).ToLowerInvariant();
                Object o = null;
                if (textExtensions.Contains(ext)) o = new TextAsset(File.ReadAllBytes(file));
                else if (imageExtensions.Contains(ext) && ImageFactory != null) o = ImageFactory(File.ReadAllBytes(file), path);
                else if (ext == ".asset") o = AssetFile(File.ReadAllText(file));
                if (o == null) continue;
                o.name = baseName;
                fromFiles[path] = o;
                return o;
            }
            return null;
        }

        /// <summary>A data asset: JSON whose m_Script names its ScriptableObject class.</summary>
        static Object AssetFile(string json)
        {
            string script = (string)Newtonsoft.Json.Linq.JObject.Parse(json)["m_Script"] ?? "";
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).FirstOrDefault(t => t != null && typeof(ScriptableObject).IsAssignableFrom(t));
            return type == null ? null : StandIn.LoadAsset(type, json);
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            path = Normal(path);
            var found = new List<Object>();
            foreach (var kv in registered)
                if ((kv.Key == path || path.Length == 0 || kv.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)) && kv.Value != null && type.IsInstanceOfType(kv.Value))
                    found.Add(kv.Value);
            string dir = Path.Combine(Folder, path);
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Normal(file.Substring(Folder.Length));
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    if (registered.ContainsKey(rel)) continue;
                    var o = FromFile(rel, type);
                    if (o != null && type.IsInstanceOfType(o)) found.Add(o);
                }
            return found.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync(string path, Type type) =>
            new ResourceRequest(op => { ((ResourceRequest)op).loaded = Load(path, type); return true; });

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(op => true);
    }
}
