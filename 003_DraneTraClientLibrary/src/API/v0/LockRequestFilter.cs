/*
 * Holds optional lock search criteria: system identifier, name, address and the created and
 * updated audit fields. Each is null until set, and the nullable dates let either bound be left
 * out.
 */
using System;

namespace DraneTra.ClientLibrary.API.v0
{
    public class LockRequestFilter
    {
        public string SystemId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }

        public string UpdatedBy { get; set; }
        public DateTime? UpdatedAfter { get; set; }
        public DateTime? UpdatedBefore { get; set; }
    }
}
