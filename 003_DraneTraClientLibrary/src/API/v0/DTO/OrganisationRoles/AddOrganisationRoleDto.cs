using DraneTra.ClientLibrary.API.v0.Constants;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles
{
    /// <summary>
    ///     Transport object containing the minimal data required to add a new organisation role.
    /// </summary>
    public class AddOrganisationRoleDto
    {
        /// <summary>
        ///     Name of the new organisation role.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Description of the new organisation role.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Privileges associated to the new organisation role.
        /// </summary>
        public IEnumerable<Privilege> Privileges { get; set; }
    }
}
