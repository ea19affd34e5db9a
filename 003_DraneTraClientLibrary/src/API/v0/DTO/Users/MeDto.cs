/*
 * Profile of the signed-in user, as returned by GetMeAsync from users/me. Unlike UserDto, its
 * nested role type also lists the privileges each role grants, and it has no audit fields.
 */
using System.Collections.Generic;
using DraneTra.ClientLibrary.API.v0.Constants;

namespace DraneTra.ClientLibrary.API.v0.DTO.Users
{
  public class MeDto
  {
    public class OrganisationRoleDto
    {
      public int OrganisationRoleId { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public List<Privilege> Privileges { get; set; }
      public OrganisationRoleType RoleType { get; set; }
    }

    /// <summary>
    /// A trimmed organisation holding only an id and a name. It is a separate type from the
    /// top-level OrganisationDto despite the shared name.
    /// </summary>
    public class OrganisationDto
    {
      public int OrganisationId { get; set; }
      public string Name { get; set; }
    }

    public int UserId { get; set; }
    public string Email { get; set; }
    public string UserName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public OrganisationDto Organisation { get; set; }
    public List<OrganisationRoleDto> OrganisationRoles { get; set; }
    public string CompanyName { get; set; }
  }
}
