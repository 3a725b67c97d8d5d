// Stand-in for Unity's JsonUtility, through Newtonsoft.Json with Unity's rules: public and [SerializeField] fields of serializable types, no properties, no dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(IEnumerable).IsAssignableFrom(t)) return "{}";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(settings).Serialize(w, obj);
            return sw.ToString();
        }

        static readonly JsonSerializerSettings assetSettings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(true),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        /// <summary>Stand-in only: fills a data asset from its file, where a field that references another asset holds that asset's path under Resources.</summary>
        internal static void PopulateAsset(string json, object asset) => JsonConvert.PopulateObject(json, asset, assetSettings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = New(type);
            Populate(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!string.IsNullOrEmpty(json)) Populate(json, objectToOverwrite);
        }

        static void Populate(string json, object target)
        {
            try
            {
                if (!json.TrimStart().StartsWith("{")) throw new ArgumentException("JSON must represent an object type.");
                JsonConvert.PopulateObject(json, target, settings);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        /// <summary>A new object as Unity makes one: through its parameterless constructor, else without calling a constructor.</summary>
        internal static object New(Type t) => t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
            : t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);

        /// <summary>Unity's field rules: which fields are written and read.</summary>
        sealed class UnityContractResolver : DefaultContractResolver
        {
            readonly bool assetPaths;
            public UnityContractResolver(bool assetPaths = false) { this.assetPaths = assetPaths; }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                var f = (FieldInfo)member;
                p.Readable = p.Writable = true;
                p.ValueProvider = new NullFilling(f);
                return p;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var c = base.CreateContract(objectType);
                if (c is JsonObjectContract oc && !objectType.IsAbstract && !objectType.IsInterface) oc.DefaultCreator = () => New(objectType);
                if (assetPaths && typeof(Object).IsAssignableFrom(objectType)) c.Converter = new ResourcePath();
                return c;
            }

            bool Serializable(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || assetPaths && typeof(Object).IsAssignableFrom(t)) return true;
                if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
                if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
                // Outside asset files, a field holding a Unity object is left out here, where
                // Unity's ToJson writes it as an instance ID.
                if (typeof(Object).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
                return t.IsDefined(typeof(SerializableAttribute), false);
            }
        }

        /// <summary>A reference to another asset, read from its path under Resources.</summary>
        sealed class ResourcePath : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override bool CanWrite => false;
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => reader.Value is string path ? Resources.Load(path, objectType) : null;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        /// <summary>Unity writes no nulls: a missing string, array, list or object is written empty.</summary>
        sealed class NullFilling : IValueProvider
        {
            readonly FieldInfo field;
            public NullFilling(FieldInfo field) { this.field = field; }
            public void SetValue(object target, object value) => field.SetValue(target, value ?? (field.FieldType.IsValueType || typeof(Object).IsAssignableFrom(field.FieldType) ? null : New(field.FieldType)));
            public object GetValue(object target) => field.GetValue(target) ?? New(field.FieldType);
        }
    }
}
