using Newtonsoft.Json;
using System.IO;

namespace WoteverCommon
{
    /// <summary>
    /// JSON text and file helpers. Reading a missing or unreadable file gives default(T); writing
    /// creates the target folder first.
    /// </summary>
    public static class JsonExtensions
    {
        public static string ToJson(this object obj) => JsonConvert.SerializeObject(obj, Formatting.Indented);

        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>A deep copy through JSON, of the object's runtime type.</summary>
        public static object JsonClone(this object obj) => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), obj.GetType());

        public static T FromJsonFile<T>(this string path, JsonSerializerSettings settings = null)
        {
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), settings) : default(T);
            }
            catch
            {
                return default(T);
            }
        }

        public static T FromJsonFileOrDefault<T>(this string path) => FromJsonFile<T>(path);

        public static void ToJsonFile(this object obj, string path, bool indented = true) => WriteJson(path, JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None));

        public static void ToJsonFile(this object obj, string path, JsonSerializerSettings settings) => WriteJson(path, JsonConvert.SerializeObject(obj, Formatting.Indented, settings));

        /// <summary>
        /// Writes a temporary file first and then puts it in place, so the file is never left half
        /// written.
        /// </summary>
        public static void ToSecureJsonFile(object obj, string path, bool indented)
        {
            obj.ToJsonFile(path + ".tmp", indented);
            File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        private static void WriteJson(string path, string json)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, json);
        }
    }
}
