/*
 * Contract that supplies a string identifier for the device.
 */
namespace bLockManager.Services
{
    public interface IDeviceId
    {
        string GetIdentifier();
    }
}
