// Stand-in for Unity's player-platform classes the scripts use: Debug (prints to standard output),
// Application (persistentDataPath from the environment variable UNITY_PERSISTENT_DATA_PATH,
// OpenURL prints), PlayerPrefs (kept in a file under persistentDataPath), JsonUtility (over the
// serialized fields), Handheld.Vibrate (prints), Input and Screen (set by the host) and
// AndroidJavaObject (there is no Android device: calls print). Own code, written from what the
// scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(Text(message)); }

        public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }

        public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }

        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class Application
    {
        // Read each time, so that a run or a test can point it at a folder of its own.
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "unity-stand-in", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Always true in this stub, unlike Unity, which gives false in the Editor outside Play
        /// Mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// Only prints the URL, where Unity hands it to the platform to open, for example in a
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    // Kept in persistentDataPath/playerprefs.json; the file is written on every change and on
    // Save, and read again whenever persistentDataPath names another folder.
    public static class PlayerPrefs
    {
        const string file_name = "playerprefs.json";

        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string store_folder;

        static Store Current
        {
            get
            {
                var folder = Application.persistentDataPath;
                if (store == null || folder != store_folder)
                {
                    store = Load(Path.Combine(folder, file_name));
                    store_folder = folder;
                }
                return store;
            }
        }

        static Store Load(string path)
        {
            if (!File.Exists(path)) return new Store();
            try
            {
                var s = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store();
                s.ints = s.ints ?? new Dictionary<string, int>();
                s.floats = s.floats ?? new Dictionary<string, float>();
                s.strings = s.strings ?? new Dictionary<string, string>();
                return s;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + ex.Message);
                return new Store();
            }
        }

        static void Write()
        {
            var s = Current;
            var path = Path.Combine(store_folder, file_name);
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(s, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, path, true);
        }

        static void Forget(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            var s = Current;
            Forget(s, key);
            s.ints[key] = value;
            Write();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return Current.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            var s = Current;
            Forget(s, key);
            s.strings[key] = value ?? "";
            Write();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Current.strings.TryGetValue(key, out v) ? v : defaultValue;
        }
    }

    // Over the fields Unity's serializer would take: public or [SerializeField], not
    // [NonSerialized] or readonly, of a primitive, enum, string, engine struct (Vector3, Color, ...),
    // [Serializable] class or struct, or a one-dimensional array or List of those. Object
    // references are left out.
    public static class JsonUtility
    {
        static readonly Dictionary<Type, List<FieldInfo>> field_cache = new Dictionary<Type, List<FieldInfo>>();

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(w, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            // Any type is built with its constructor here, engine objects included, unlike Unity,
            // which throws for MonoBehaviour and ScriptableObject types and points to
            // FromJsonOverwrite instead.
            object obj = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var doc = JsonDocument.Parse(json))
                ReadObject(doc.RootElement, objectToOverwrite);
        }

        // The serialized fields, less references to engine objects.
        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> list;
            if (field_cache.TryGetValue(type, out list)) return list;
            list = Serializer.Fields(type).FindAll(f =>
            {
                var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                return !typeof(Object).IsAssignableFrom(t);
            });
            field_cache[type] = list;
            return list;
        }

        // ---- writing ----
        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj));
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                else if (t == typeof(float)) w.WriteNumberValue((float)v);
                else w.WriteNumberValue(d);
                return;
            }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t.IsPrimitive || t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t.IsArray || t.IsGenericType)
            {
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null)
                    foreach (var item in (IEnumerable)v) WriteValue(w, elem, item);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, v ?? Activator.CreateInstance(t, true));
        }

        // ---- reading ----
        static void ReadObject(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(target.GetType()))
            {
                JsonElement v;
                if (e.TryGetProperty(f.Name, out v)) f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
            }
        }

        static object ReadValue(JsonElement e, Type t, object existing)
        {
            var kind = e.ValueKind;
            if (t == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : kind == JsonValueKind.Null ? "" : existing;
            if (t == typeof(bool)) return kind == JsonValueKind.True ? true : kind == JsonValueKind.False ? false : existing;
            if (t == typeof(float) || t == typeof(double))
            {
                double d;
                if (kind == JsonValueKind.Number) d = e.GetDouble();
                else if (kind != JsonValueKind.String || !double.TryParse(e.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return existing;
                return t == typeof(float) ? (object)(float)d : d;
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                if (kind != JsonValueKind.Number) return existing;
                if (t == typeof(ulong)) return e.GetUInt64();
                long l;
                if (!e.TryGetInt64(out l)) l = (long)e.GetDouble();
                if (t.IsEnum) return Enum.ToObject(t, l);
                return Convert.ChangeType(l, t);
            }
            if (t.IsArray || t.IsGenericType)
            {
                if (kind != JsonValueKind.Array) return existing;
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in e.EnumerateArray()) items.Add(ReadValue(item, elem, elem.IsValueType ? Activator.CreateInstance(elem) : null));
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (kind != JsonValueKind.Object) return existing;
            var target = existing ?? Activator.CreateInstance(t, true);
            ReadObject(e, target);
            return target;
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Only prints a line, where Unity makes a handheld device vibrate.
        /// </summary>
        public static void Vibrate() { Console.WriteLine("Vibrate"); }
    }

    // One pointer, the host's touch: while it is down, mouse button 0 is held and there is one touch.
    public static class Input
    {
        static bool pointer_down;
        static Vector3 pointer_position;

        /// <summary>
        /// Any button but 0 gives false in this stub, unlike Unity, which also reports the right
        /// and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && pointer_down; }

        /// <summary>
        /// In Unity a held mouse button makes no touch, and a device can report several touches at
        /// once; here the single pointer counts as both.
        /// </summary>
        public static int touchCount { get { return pointer_down ? 1 : 0; } }

        public static Vector3 mousePosition { get { return pointer_position; } }

        internal static void SetPointer(bool down, Vector3 position)
        {
            pointer_down = down;
            pointer_position = position;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed defaults that only the host changes, where Unity reports the size and
        /// density of the real display.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi { get; internal set; } = 480f;
    }

    // There is no Android device here: a call only prints its method's name.
    public class AndroidJavaObject
    {
        /// <summary>
        /// The arguments are ignored and nothing is run, where Unity invokes the named Java method
        /// on the device.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            Console.WriteLine("AndroidJavaObject.Call " + methodName);
        }
    }
}
