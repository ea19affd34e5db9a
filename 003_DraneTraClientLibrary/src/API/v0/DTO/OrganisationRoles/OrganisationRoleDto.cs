using DraneTra.ClientLibrary.API.v0.Constants;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles
{
    /// <summary>
    ///     Transport object describing an organisation role.
    /// </summary>
    public class OrganisationRoleDto : ChangeTrackingDto
    {
        /// <summary>
        ///     Id of the organisation role.
        /// </summary>
        public int OrganisationRoleId { get; set; }

        /// <summary>
        ///     Name of the organisation role.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Description of the organisation role.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Indicates if the organisation role is a fixed system role.
        /// </summary>
        public bool IsFixedSystemRole { get; set; }

        /// <summary>
        ///     Type of the organisation role.
        /// </summary>
        public OrganisationRoleType RoleType { get; set; }

        /// <summary>
        ///     Organisation associated with the organisation role.
        /// </summary>
        public OrganisationDto Organisation { get; set; }

        /// <summary>
        ///     Privileges associated to the organisation role.
        /// </summary>
        public List<Privilege> Privileges { get; set; }

        /// <summary>
        ///     Organisation DTO.
        /// </summary>
        public class OrganisationDto
        {
            /// <summary>
            ///     Id of the organisation.
            /// </summary>
            public int OrganisationId { get; set; }

            /// <summary>
            ///     Name of the organisation.
            /// </summary>
            public string Name { get; set; }
        }
    }
}
