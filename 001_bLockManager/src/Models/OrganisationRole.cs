/*
 * Wraps one organisation role from the user profile DTO in a model whose properties are set only
 * in the constructor; the Privileges list itself can still be changed by callers.
 */
using System.Collections.Generic;
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.Users;

namespace bLockManager.Models
{
    /// <summary>
    /// One organisation role of the signed-in user, with its privileges.
    /// </summary>
    public class OrganisationRole
    {
        public OrganisationRole(MeDto.OrganisationRoleDto dto)
        {
            OrganisationRoleId = dto.OrganisationRoleId;
            Name = dto.Name;
            RoleType = dto.RoleType;
            // A missing privilege list becomes an empty list, so callers can enumerate Privileges
            // without a null check.
            Privileges = dto.Privileges ?? new List<Privilege>();
        }

        public int OrganisationRoleId { get; }
        public string Name { get; }
        public OrganisationRoleType RoleType { get; }
        public List<Privilege> Privileges { get; }
    }
}
