using DraneTra.ClientLibrary.API.v0.Constants;

namespace DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles
{
    /// <summary>
    ///     Transport object describing a privilege.
    /// </summary>
    public class PrivilegeInfoDto
    {
        /// <summary>
        ///     Id of the privilege.
        /// </summary>
        public int PrivilegeId { get; set; }

        /// <summary>
        ///     Name of the privilege.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Category associated to the privilege.
        /// </summary>
        public string Category { get; set; }
    }
}
