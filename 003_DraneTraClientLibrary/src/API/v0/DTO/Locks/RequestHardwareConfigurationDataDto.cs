namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Transport object to request data for hardware locking configuration.
    /// </summary>
    public class RequestHardwareConfigurationDataDto
    {
        /// <summary>
        ///     Offline key to to be sent to the lock.
        /// </summary>
        public byte[] OfflineKey { get; set; }

        /// <summary>
        ///     Online key to to be sent to the lock.
        /// </summary>
        public byte[] OnlineKey { get; set; }

        /// <summary>
        ///     Installation key to to be sent to the lock.
        /// </summary>
        public byte[] InstallationKey { get; set; }
    }
}
