/*
 * User record as returned by GetUserAsync, GetUsersAsync, AddUserAsync and UpdateUserAsync, with
 * audit fields inherited from ChangeTrackingDto. Its nested organisation and role types are
 * separate from the same-named types in MeDto. The role type here has no privilege list.
 */
using System.Collections.Generic;
using DraneTra.ClientLibrary.API.v0.Constants;

namespace DraneTra.ClientLibrary.API.v0.DTO.Users
{
  public class UserDto : ChangeTrackingDto
  {
    public class OrganisationDto
    {
      public int OrganisationId { get; set; }
      public string Name { get; set; }
    }

    public class OrganisationRoleDto
    {
      public int OrganisationRoleId { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public OrganisationRoleType RoleType { get; set; }
    }

    public int UserId { get; set; }
    public string Email { get; set; }
    public string UserName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool IsDisabled { get; set; }
    public bool IsFixedSystemUser { get; set; }
    public bool IsHidden { get; set; }
    /// <summary>
    /// Only a count; the access rights themselves are not part of this shape.
    /// </summary>
    public int AccessRightsCount { get; set; }
    public bool IsActive { get; set; }
    public string CompanyName { get; set; }    
    public OrganisationDto Organisation { get; set; }
    /// <summary>
    /// GetUserAsync and GetUsersAsync send includeOrganisationRoles as a query flag to ask for
    /// these.
    /// </summary>
    public List<OrganisationRoleDto> OrganisationRoles { get; set; }
  }
}
