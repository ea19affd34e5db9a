/*
 * Holds optional organisation role search criteria. The role list query adds a query parameter
 * only for a non-empty string or a non-null date, so unset properties send nothing.
 */
using System;

namespace DraneTra.ClientLibrary.API.v0
{
    public class OrganisationRoleRequestFilter
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }

        public string UpdatedBy { get; set; }
        public DateTime? UpdatedAfter { get; set; }
        public DateTime? UpdatedBefore { get; set; }
    }
}
