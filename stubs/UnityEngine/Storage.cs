// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in a JSON file, Resources.Load of plain prefab and text files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string _path;
        static Dictionary<string, object> _values;

        // Stand-in-own: the file; default from GAME_PLAYERPREFS, else playerprefs.json in the current directory.
        public static string FilePath
        {
            get { return _path ?? (_path = Environment.GetEnvironmentVariable("GAME_PLAYERPREFS") is string s && s.Length > 0 ? s : Path.GetFullPath("playerprefs.json")); }
            set { _path = value; _values = null; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    try
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        {
                            if (p.Value.Type == JTokenType.Integer) _values[p.Name] = (int)p.Value;
                            else if (p.Value.Type == JTokenType.Float) _values[p.Name] = (float)p.Value;
                            else if (p.Value.Type == JTokenType.String) _values[p.Name] = (string)p.Value;
                        }
                    }
                    catch (Exception e) { Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
                }
                return _values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        /// <summary>
        /// Only this call writes the file, so keys set or deleted since the last Save are lost when
        /// the process ends; Unity's PlayerPrefs also write themselves to disk when the application
        /// quits.
        /// </summary>
        public static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text ?? string.Empty; }
        public string text { get; private set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        static string _root;

        // Stand-in-own: folder holding "<path>.prefab" files.
        public static string RootPath
        {
            get { return _root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set { _root = value; _cache.Clear(); }
        }

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        });

        public static Object Load(string path)
        {
            if (_cache.TryGetValue(path, out GameObject cached) && cached != null) return cached;
            string file = Path.Combine(RootPath, path + ".prefab");
            // Only .prefab and then .txt files are tried, and any other path gives null; Unity's
            // Resources.Load also loads textures, audio, materials and other asset types.
            if (!File.Exists(file)) return LoadText(path);
            EngineLoop._suspend++;
            try
            {
                GameObject go = Build(JObject.Parse(File.ReadAllText(file)), null);
                return _cache[path] = go;
            }
            catch (Exception e)
            {
                Debug.LogError("Resources.Load(" + path + "): " + e.Message);
                return null;
            }
            finally { EngineLoop._suspend--; }
        }

        // A text file beside the prefabs ("<path>.txt") loads as a TextAsset.
        static TextAsset LoadText(string path)
        {
            // Only the .txt extension is looked for; Unity also imports files such as .json,
            // .bytes and .csv under Resources as TextAssets.
            string file = Path.Combine(RootPath, path + ".txt");
            return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
        }

        static GameObject Build(JObject j, Transform parent)
        {
            GameObject go = new GameObject((string)j["name"] ?? "New Game Object");
            if (parent == null) go.isPrefabAsset = true;
            else go.transform.SetParent(parent, false);
            go._activeSelf = (bool?)j["active"] ?? true;
            go.tag = (string)j["tag"] ?? "Untagged";
            go.layer = (int?)j["layer"] ?? 0;
            foreach (JObject jc in (j["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                Type t = FindType((string)jc["type"]);
                if (t == null) { Debug.LogError("Resources: unknown component type " + jc["type"]); continue; }
                Component c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
                foreach (var p in (jc["fields"] as JObject ?? new JObject()).Properties())
                {
                    FieldInfo f = Cloner.SerializedFields(t).FirstOrDefault(x => x.Name == p.Name);
                    if (f == null) { Debug.LogWarning("Resources: " + t.Name + " has no serialized field " + p.Name); continue; }
                    f.SetValue(c, p.Value.ToObject(f.FieldType, Serializer));
                }
            }
            foreach (JObject jc in (j["children"] as JArray ?? new JArray()).OfType<JObject>()) Build(jc, go.transform);
            return go;
        }

        static Type FindType(string name)
        {
            if (name == null) return null;
            if (_types.TryGetValue(name, out Type t)) return t;
            for (int pass = 0; pass < 2 && t == null; pass++)
            {
                // second pass: load what the loaded assemblies reference (a component's assembly may not be loaded yet)
                if (pass == 1)
                    foreach (AssemblyName an in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToArray())
                        try { Assembly.Load(an); } catch (Exception) { }
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                    t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                    if (t != null) break;
                }
            }
            if (t != null) _types[name] = t;
            return t;
        }

        internal static void ClearCache() { _cache.Clear(); }

        // Reads and writes fields the way Unity serializes them: public or [SerializeField], no properties.
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (objectType.IsPrimitive || objectType == typeof(string)) return base.GetSerializableMembers(objectType);
                return Cloner.SerializableFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }
}
