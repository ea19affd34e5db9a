/*
 * Holds optional text and date criteria for keycard template searches. It has the same shape as
 * the keycard filter, and every property is null until it is set.
 */
using System;

namespace DraneTra.ClientLibrary.API.v0
{
    public class KeycardTemplateRequestFilter
    {
        public string Name { get; set; }
        public string UserFullName { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }

        public string UpdatedBy { get; set; }
        public DateTime? UpdatedAfter { get; set; }
        public DateTime? UpdatedBefore { get; set; }
    }
}
