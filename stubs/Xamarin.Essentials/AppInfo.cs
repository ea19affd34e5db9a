// Stand-in for Xamarin.Essentials.AppInfo (the served package throws off-device): the version of
// the program that runs, from its entry assembly.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                var version = entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? entry?.GetName().Version?.ToString();
                if (string.IsNullOrEmpty(version))
                {
                    return "1.0.0";
                }
                // The SDK appends "+<commit>" to the informational version; the app shows the version alone.
                var plus = version.IndexOf('+');
                return plus > 0 ? version.Substring(0, plus) : version;
            }
        }
    }
}
