// Stand-in for the Unity engine: assets (materials, shaders, sprites, clips), Resources served
// from the host's prefab root, PlayerPrefs kept in memory and saved to a text file, the
// rendering settings, the inspector attributes and WWW doing a real HTTP request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The assets are the host's prefabs under the inactive root object "Resources", whose
    /// folders are plain objects holding only a transform.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            Transform root = Root();
            Transform found = root == null ? null : root.Find(path);
            // Only GameObjects come back here, so asking for a Sprite, Material or AudioClip gives
            // null, unlike Unity, which loads an asset of that type.
            return found == null ? null : found.gameObject as T;
        }

        /// <summary>
        /// The prefabs below a folder in order, through its sub-folders; "" is every prefab.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            Transform root = Root();
            Transform folder = root == null || path == string.Empty ? root : root.Find(path);
            if (folder != null)
            {
                Collect(folder, found);
            }
            return found.ToArray();
        }

        static void Collect<T>(Transform folder, List<T> found) where T : Object
        {
            foreach (Transform child in folder.children)
            {
                if (child.gameObject.components.Count == 1)
                {
                    Collect(child, found);
                }
                else if (child.gameObject is T)
                {
                    found.Add(child.gameObject as T);
                }
            }
        }

        /// <summary>
        /// This does nothing here, unlike Unity, which unloads assets that nothing references and
        /// returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        static Transform Root()
        {
            foreach (GameObject go in Engine.objects)
            {
                if (go.name == "Resources" && go.transform.parent == null && !go.doomed)
                {
                    return go.transform;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Values live in memory; the first read loads the file named by PLAYERPREFS_FILE (else
    /// playerprefs.txt in the current folder), and Save writes them there.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt"; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] parts = line.Split('\t');
                            string value = Uri.UnescapeDataString(parts[2]);
                            string key = Uri.UnescapeDataString(parts[1]);
                            switch (parts[0])
                            {
                                case "i": values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                                case "f": values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                                default: values[key] = value; break;
                            }
                        }
                    }
                }
                return values;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }

        public static void DeleteAll()
        {
            values = new Dictionary<string, object>();
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "i" : (pair.Value is float ? "f" : "s");
                string text = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                lines.Add(type + "\t" + Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(text));
            }
            File.WriteAllLines(FilePath, lines.ToArray());
        }
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Cubemap customReflection { get; set; }
        public static float reflectionIntensity { get; set; }
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name gives a new shader here and never null, unlike Unity, which returns null
            // for a shader it cannot find.
            return new Shader() { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            Color value;
            return colors.TryGetValue(propertyName, out value) ? value : Color.white;
        }
    }

    public class Sprite : Object
    {
    }

    public class Cubemap : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip() { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// A real HTTP GET in the background; a coroutine that yields it waits until it is done.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        volatile bool done;

        public WWW(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                    {
                        text = await client.GetStringAsync(url);
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done = true;
            });
        }

        public string error { get; private set; }
        public string text { get; private set; }

        public override bool keepWaiting
        {
            get { return !done; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute()
        {
        }

        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here, unlike Unity, whose attribute keeps them in its min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }
}
