/*
 * Request body for SetOrganisationRolesAsync, carrying role ids for one user.
 */
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Users
{
  public class SetOrganisationRolesDto
  {
    public IEnumerable<int> OrganisationRoleIds { get; set; }
  }
}
