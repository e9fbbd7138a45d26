// Stand-in for the Unity engine's assets (stubs/UnityEngine): Texture2D, Sprite, AudioClip, TextAsset, ScriptableObject, Resources, AssetBundle (a zip archive), AssetBundleManifest, Hash128, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// Assets come from plain files: AssetFactory picks the asset kind by extension and gives null
    /// when it is not of the wanted type. Resources looks a path up under FrameDriver.DataRoot's
    /// Resources folder, tries matching extensions in name order and caches hits by path and type.
    /// An AssetBundle reads a whole zip into memory and builds each entry's asset on first load,
    /// caching it per bundle until Unload. The async variants load at once and only complete on the
    /// next frame. JsonUtility wraps System.Text.Json restricted to fields.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Blank texture: it keeps its size (read from a PNG header, else 8x8).
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>
        /// Unlike Unity, nothing is decoded: only a PNG header's size is read, any other data gives
        /// 8x8, and the result is true even for data Unity would reject with false.
        /// </summary>
        public bool LoadImage(byte[] d)
        {
            bool png = d != null && d.Length > 24 && d[0] == 0x89 && d[1] == (byte)'P';
            width = png ? (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19] : 8;
            height = png ? (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23] : 8;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
    }

    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    // Blank clip: no samples are decoded.
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.FindMethod(type, "Awake", 0)?.Invoke(o, null);
            Lifecycle.FindMethod(type, "OnEnable", 0)?.Invoke(o, null);
            return o;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    // Turns a file (bundle entry or Resources file) into an asset by its extension.
    static class AssetFactory
    {
        internal static Object Make(string fileName, byte[] bytes, Type wanted)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(fileName);
            Object o;
            if (wanted == typeof(AssetBundleManifest) || name.Equals("AssetBundleManifest", StringComparison.OrdinalIgnoreCase))
            {
                o = AssetBundleManifest.FromJson(Encoding.UTF8.GetString(bytes));
            }
            else if (ext == ".asset")
            {
                o = MakeScriptable(Encoding.UTF8.GetString(bytes));
            }
            else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                var t = new Texture2D(8, 8) { name = name };
                t.LoadImage(bytes);
                o = wanted == typeof(Sprite) ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)) : t;
            }
            else if (ext == ".mp3" || ext == ".wav" || ext == ".ogg")
            {
                o = new AudioClip();
            }
            else if (ext == ".prefab")
            {
                o = new GameObject(name, true) { isAsset = true };
            }
            else if (ext == ".unity")
            {
                return null;
            }
            else
            {
                o = new TextAsset(bytes);
            }
            o.name = name;
            return wanted == null || wanted.IsInstanceOfType(o) ? o : null;
        }

        // The JSON's m_Script names the class; it is looked up in the loaded assemblies.
        static Object MakeScriptable(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            string cls = doc.RootElement.TryGetProperty("m_Script", out JsonElement s) ? s.GetString() : null;
            Type type = AppDomain.CurrentDomain.GetAssemblies().Reverse()
                .Select(a => a.GetType(cls, false) ?? SafeTypes(a).FirstOrDefault(t => t.Name == cls))
                .FirstOrDefault(t => t != null && typeof(ScriptableObject).IsAssignableFrom(t));
            if (type == null)
            {
                Debug.LogWarning("The referenced script (" + cls + ") on this asset is missing!");
                return ScriptableObject.CreateInstance(typeof(ScriptableObject));
            }
            ScriptableObject o = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(json, o);
            return o;
        }

        static Type[] SafeTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object result;
        public Object asset => result;
    }

    public class AssetBundleRequest : ResourceRequest
    {
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle bundle;
        public AssetBundle assetBundle => bundle;
    }

    // Reads <root>/Resources/<path>.<any ext>; each path is loaded once and kept.
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal static void Reset() => cache.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            if (cache.TryGetValue(key, out Object hit) && hit)
            {
                return hit;
            }
            string full = Path.Combine(FrameDriver.DataRoot, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(x => x))
            {
                if (Path.GetFileNameWithoutExtension(f) != Path.GetFileName(full) || f.EndsWith(".meta"))
                {
                    continue;
                }
                Object o = AssetFactory.Make(f, File.ReadAllBytes(f), systemTypeInstance);
                if (o != null)
                {
                    return cache[key] = o;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // The load runs during this call, unlike Unity's background load; only the completion
            // waits a frame.
            var r = new ResourceRequest { result = Load(path) };
            r.CompleteNextFrame();
            return r;
        }
    }

    // A bundle file is a zip archive; entries become assets by extension.
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static void Reset()
        {
            loaded.Clear();
            Resources.Reset();
        }

        public bool isStreamedSceneAssetBundle => entries.Count > 0 && entries.Keys.All(k => k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase));

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            // Loading the same file twice gives a second bundle here, while Unity refuses a bundle
            // whose contents are already loaded and returns null.
            return LoadFromBytes(File.ReadAllBytes(path), Path.GetFileName(path));
        }
        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromBytes(binary, "memory");
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => Later(LoadFromFile(path));
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => Later(LoadFromMemory(binary));

        static AssetBundleCreateRequest Later(AssetBundle b)
        {
            var r = new AssetBundleCreateRequest { bundle = b };
            r.CompleteNextFrame();
            return r;
        }

        static AssetBundle LoadFromBytes(byte[] data, string name)
        {
            var b = new AssetBundle { name = name };
            try
            {
                using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    if (e.Name.Length == 0)
                    {
                        continue;
                    }
                    using var ms = new MemoryStream();
                    using (Stream s = e.Open())
                    {
                        s.CopyTo(ms);
                    }
                    b.entries[e.FullName] = ms.ToArray();
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + name + "'.");
                return null;
            }
            loaded.Add(b);
            return b;
        }

        // An entry matches by its path or file name, case-insensitively, with or without extension.
        string Match(string assetName)
        {
            string n = assetName.Replace('\\', '/');
            string f = Path.GetFileName(n);
            foreach (string k in entries.Keys)
            {
                string kf = Path.GetFileName(k);
                foreach (string cand in new[] { k, kf, Path.ChangeExtension(k, null), Path.GetFileNameWithoutExtension(k) })
                {
                    if (cand.Equals(n, StringComparison.OrdinalIgnoreCase) || cand.Equals(f, StringComparison.OrdinalIgnoreCase))
                    {
                        return k;
                    }
                }
            }
            return null;
        }

        Object Get(string entry, Type type)
        {
            string key = entry + "|" + type?.FullName;
            if (!assets.TryGetValue(key, out Object o) || !o)
            {
                o = AssetFactory.Make(entry, entries[entry], type);
                if (o != null)
                {
                    assets[key] = o;
                }
            }
            return o;
        }

        public string[] GetAllScenePaths() => entries.Keys.Where(k => k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (isStreamedSceneAssetBundle)
            {
                Debug.LogError("This method cannot be used on a streamed scene AssetBundle.");
                return null;
            }
            string e = Match(name);
            return e == null ? null : Get(e, type);
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            var r = new AssetBundleRequest { result = LoadAsset(name) };
            r.CompleteNextFrame();
            return r;
        }

        public Object[] LoadAllAssets() => entries.Keys.Select(k => Get(k, typeof(Object))).Where(o => o != null).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object o in assets.Values) FrameDriver.DestroyNow(o);
            }
            assets.Clear();
            loaded.Remove(this);
            destroyed = true;
        }
    }

    public struct Hash128
    {
        readonly string hex;
        Hash128(string hex) { this.hex = hex; }
        public static Hash128 Parse(string hashString) => new Hash128((hashString ?? "").ToLowerInvariant());
        public override string ToString() => hex ?? "00000000000000000000000000000000";
        public static bool operator ==(Hash128 a, Hash128 b) => a.ToString() == b.ToString();
        public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
        public override bool Equals(object o) => o is Hash128 h && h == this;
        public override int GetHashCode() => ToString().GetHashCode();
    }

    // JSON: { "<bundle>": { "hash": "<md5 hex of the bundle file>", "dependencies": ["<bundle>", ...] }, ... }
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, (string hash, string[] deps)> bundles = new Dictionary<string, (string, string[])>();

        internal static AssetBundleManifest FromJson(string json)
        {
            var m = new AssetBundleManifest();
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                string hash = p.Value.TryGetProperty("hash", out JsonElement h) ? h.GetString() : "";
                string[] deps = p.Value.TryGetProperty("dependencies", out JsonElement d) ? d.EnumerateArray().Select(x => x.GetString()).ToArray() : Array.Empty<string>();
                m.bundles[p.Name] = (hash, deps);
            }
            return m;
        }

        public string[] GetAllAssetBundles() => bundles.Keys.ToArray();
        public Hash128 GetAssetBundleHash(string assetBundleName) => bundles.TryGetValue(assetBundleName, out var b) ? Hash128.Parse(b.hash) : default;
        public string[] GetDirectDependencies(string assetBundleName) => bundles.TryGetValue(assetBundleName, out var b) ? b.deps.ToArray() : Array.Empty<string>();
    }

    // Public fields only, handed on to System.Text.Json.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new TextConverter() },
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    ti =>
                    {
                        if (ti.Kind != JsonTypeInfoKind.Object)
                        {
                            return;
                        }
                        // With IncludeFields, the resolver adds only public fields, so this keeps
                        // public fields and drops properties; unlike Unity, private fields marked
                        // SerializeField are neither written nor read.
                        for (int i = ti.Properties.Count - 1; i >= 0; i--)
                        {
                            if (!(ti.Properties[i].AttributeProvider is FieldInfo))
                            {
                                ti.Properties.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        };
        static readonly JsonSerializerOptions pretty = new JsonSerializerOptions(options) { WriteIndented = true };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            }
            return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, options);
        }

        // Only the fields present in the JSON are overwritten.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                // Only public fields are matched, unlike Unity, which also fills private fields
                // marked SerializeField.
                FieldInfo f = objectToOverwrite.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (f != null && !f.IsInitOnly)
                {
                    f.SetValue(objectToOverwrite, p.Value.Deserialize(f.FieldType, options));
                }
            }
        }

        // As Unity's serializer does, a JSON number or boolean read into a string field gives its text.
        sealed class TextConverter : System.Text.Json.Serialization.JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) => r.TokenType is JsonTokenType.Number or JsonTokenType.True or JsonTokenType.False ? Encoding.UTF8.GetString(r.ValueSpan) : r.GetString();
            public override void Write(Utf8JsonWriter w, string v, JsonSerializerOptions o) => w.WriteStringValue(v);
        }
    }
}
