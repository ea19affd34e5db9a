/*
 * Holds optional user search criteria: three nullable flags for hidden, active and disabled state,
 * text fields for user name, first and last name, company and email, and the created and updated
 * audit fields. Every property stays null until it is set, so any of them can be left unset.
 */
using System;

namespace DraneTra.ClientLibrary.API.v0
{
    public class UserRequestFilter
    {
        public bool? IsHidden { get; set; }

        public bool? IsActive { get; set; }

        public bool? IsDisabled { get; set; }

        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }

        public string UpdatedBy { get; set; }
        public DateTime? UpdatedAfter { get; set; }
        public DateTime? UpdatedBefore { get; set; }
    }
}
