/*
 * Request body for AddUserAsync: the new user's identity, an initial password, role ids to grant,
 * and whether an invitation email should be sent.
 */
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Users
{
  public class CreateUserDto
  {
    public string Email { get; set; }
    public string Password { get; set; }
    public string UserName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool IsHidden { get; set; }    
    public IEnumerable<int> OrganisationRoleIds { get; set; }
    public bool SendInvitationEmail { get; set; }
    public string CompanyName { get; set; }
  }
}
