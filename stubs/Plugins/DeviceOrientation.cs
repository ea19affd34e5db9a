// Stand-in for Plugin.DeviceOrientation (not served): a screen that cannot turn, so locking the
// orientation does nothing.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait,
        PortraitFlipped,
        Landscape
    }
}

namespace Plugin.DeviceOrientation
{
    public class DeviceOrientationLock
    {
        public void LockOrientation(DeviceOrientations orientation)
        {
        }
    }

    public static class CrossDeviceOrientation
    {
        public static DeviceOrientationLock Current { get; } = new DeviceOrientationLock();
    }
}
