using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Transport object containing information about the hardware configuration data.
    /// </summary>
    public class HardwareConfigurationDataDto
    {
        /// <summary>
        ///     Hardware data request identifier used to validate the request with the server.
        /// </summary>
        public Guid RequestValidationGuid { get; set; }

        /// <summary>
        ///     Command to configure the lock.
        /// </summary>
        public byte[] ConfigureCommand { get; set; }
    }
}
