namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Transport object to request data for hardware lock dispose.
    /// </summary>
    public class RequestHardwareDisposeDataDto
    {
        /// <summary>
        ///     Offline key to to be sent to the lock.
        /// </summary>
        public byte[] OfflineKey { get; set; }

        /// <summary>
        ///     Installation key to to be sent to the lock.
        /// </summary>
        public byte[] InstallationKey { get; set; }
    }

}
