/*
 * Holds optional search criteria for access rights. The nullable flags and use-count bounds stay
 * null until set, the text fields default to null, and the Created and Updated pairs can each
 * bound a time window. LockBarrelIndices starts as an empty list rather than null, so callers can
 * add indices to it directly.
 */
using System;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0
{
    public class AccessRightRequestFilter
    {
        public bool? IsExpired { get; set; }

        public bool? IsHidden { get; set; }

        public bool? IsDisabled { get; set; }

        public List<byte> LockBarrelIndices { get; set; } = new List<byte>();

        public uint? UseCountLesserThanOrEqual { get; set; }

        public uint? UseCountGreaterThanOrEqual { get; set; }

        public string Name { get; set; }
        public string LockBarrelDescription { get; set; }
        public string LockName { get; set; }
        public string UserFullName { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }

        public string UpdatedBy { get; set; }
        public DateTime? UpdatedAfter { get; set; }
        public DateTime? UpdatedBefore { get; set; }
    }
}
