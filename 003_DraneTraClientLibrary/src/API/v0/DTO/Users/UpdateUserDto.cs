/*
 * Request body for UpdateUserAsync. Compared with CreateUserDto it has no password and no
 * invitation flag.
 */
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Users
{
  public class UpdateUserDto
  {
    public string Email { get; set; }
    public string UserName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string CompanyName { get; set; }
    public bool IsHidden { get; set; }
    public IEnumerable<int> OrganisationRoleIds { get; set; }
  }
}
