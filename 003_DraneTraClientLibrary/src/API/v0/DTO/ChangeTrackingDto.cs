/*
 * Shared audit fields that other DTOs inherit: who created and who last updated a record, and
 * when, held as nullable UTC times. The nested user type carries that person's id, email, user
 * name and full name.
 */
using System;
using Newtonsoft.Json;

namespace DraneTra.ClientLibrary.API.v0.DTO
{
  public class ChangeTrackingDto
  {
    public class ChangeTrackingUserDto
    {
      public int UserId { get; set; }
      public string Email { get; set; }
      public string UserName { get; set; }
      public string FirstName { get; set; }
      public string LastName { get; set; }
    }
    /// <summary>
    /// NullValueHandling.Ignore leaves each of these four properties out of serialized JSON when it
    /// is null, so a DTO with no audit data has no such keys.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ChangeTrackingUserDto CreatedBy { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? CreatedOnUtc { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ChangeTrackingUserDto UpdatedBy { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? UpdatedOnUtc { get; set; }
  }
}
