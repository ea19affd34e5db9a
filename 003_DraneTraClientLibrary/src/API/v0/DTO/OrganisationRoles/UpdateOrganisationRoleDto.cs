using DraneTra.ClientLibrary.API.v0.Constants;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles
{
    /// <summary>
    ///     Transport object containing the data to be updated for a organisation role.
    /// </summary>
    public class UpdateOrganisationRoleDto
    {
        /// <summary>
        ///     Name of the organisation role.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Description of the organisation role.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Privileges associated to the organisation role.
        /// </summary>
        public IEnumerable<Privilege> Privileges { get; set; }
    }
}
