using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;

namespace bLockManager.Data
{
    /// <summary>
    /// One barrel of the user's offline access data, as the user's own access list shows it.
    /// </summary>
    public class LockBarrelData
    {
        public LockBarrelData(byte[] systemId, string name, string description, string address, OfflineAccessLockDto lockDto, OfflineAccessLockDto.LockBarrelDto barrelDto)
        {
            SerialNumber = systemId;
            Name = name;
            Description = description;
            Address = address;
            BarrelDto = barrelDto;
        }

        public byte[] SerialNumber { get; }
        public string Name { get; }
        public string Description { get; }
        public string Address { get; }
        public OfflineAccessLockDto.LockBarrelDto BarrelDto { get; }
    }
}
