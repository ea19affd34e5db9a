// Stand-in for Xamarin.Essentials.SecureStorage (the device's keystore or keychain): the values
// live in securestorage.json beside the preferences, apart from them.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string File = "securestorage.json";

        public static Task<string> GetAsync(string key) => Task.FromResult((string)Preferences.Load(File)[key]);

        public static Task SetAsync(string key, string value)
        {
            Preferences.Store(key, value, File);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var found = (string)Preferences.Load(File)[key] != null;
            Preferences.Store(key, JValue.CreateNull(), File);
            return found;
        }
    }
}
