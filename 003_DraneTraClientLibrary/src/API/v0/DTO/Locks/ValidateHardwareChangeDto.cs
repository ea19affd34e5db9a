/*
 * Names a hardware change request by its GUID, with the same single field as
 * InvalidateHardwareChangeDto.
 */
using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    public class ValidateHardwareChangeDto
    {
        /// <summary>
        ///     Request identifier.
        /// </summary>
        public Guid RequestGuid { get; set; }
    }
}
