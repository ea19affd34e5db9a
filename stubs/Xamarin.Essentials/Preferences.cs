// Stand-in for Xamarin.Essentials.Preferences (the served package throws off-device): the values
// live in preferences.json in the user's local application data folder, read on every Get and
// written on every Set. The folder is looked up on each call, so a change of HOME takes effect.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string Get(string key, string defaultValue)
        {
            var token = Load()[key];
            return token != null && token.Type == JTokenType.String ? (string)token : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            var token = Load()[key];
            return token != null && token.Type == JTokenType.Boolean ? (bool)token : defaultValue;
        }

        public static void Set(string key, string value) => Store(key, value);

        public static void Set(string key, bool value) => Store(key, value);

        static string FilePath(string file)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
            return Path.Combine(folder, file);
        }

        internal static JObject Load(string file = "preferences.json")
        {
            lock (gate)
            {
                var path = FilePath(file);
                return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
        }

        internal static void Store(string key, JToken value, string file = "preferences.json")
        {
            lock (gate)
            {
                var path = FilePath(file);
                var all = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                all[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, all.ToString(Formatting.Indented));
            }
        }
    }
}
