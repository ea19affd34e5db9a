using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Transport object containing properties to invalidate hardware data request.
    /// </summary>
    public class InvalidateHardwareChangeDto
    {
        /// <summary>
        ///     Request identifier.
        /// </summary>
        public Guid RequestGuid { get; set; }
    }
}
