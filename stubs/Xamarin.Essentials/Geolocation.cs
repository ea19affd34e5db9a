// Stand-in for Xamarin.Essentials.Geolocation and Permissions (the served package throws
// off-device): this machine has no location fix, so the last known location is null.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);
    }

    // Only named in a `using static`; nothing in it is called.
    public static class Permissions
    {
    }
}
