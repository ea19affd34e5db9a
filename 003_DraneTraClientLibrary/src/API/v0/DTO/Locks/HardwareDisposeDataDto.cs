using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Transport object containing information about the hardware dispose data.
    /// </summary>
    public class HardwareDisposeDataDto
    {
        /// <summary>
        ///     Hardware data request identifier used to validate the request with the server.
        /// </summary>
        public Guid RequestValidationGuid { get; set; }

        /// <summary>
        ///     Command to reset all functional parameters of the lock.
        /// </summary>
        public byte[] SetParametersCommand { get; set; }

        /// <summary>
        ///     Command to dispose the lock.
        /// </summary>
        public byte[] DisposeLockCommand { get; set; }
    }
}
