/*
 * Holds optional criteria for lock access log searches: nullable lock, user and barrel
 * identifiers, text matches and an After/Before time window. The index and action lists start
 * empty rather than null, so entries can be appended to them directly.
 */
using System;
using System.Collections.Generic;
using DraneTra.ClientLibrary.API.v0.Constants;

namespace DraneTra.ClientLibrary.API.v0
{
    public class LockAccessLogRequestFilter
    {
        public int? LockId { get; set; }
        public int? UserId { get; set; }
        public int? LockBarrelId { get; set; }

        public List<byte> LockBarrelIndices { get; set; } = new List<byte>();

        public List<LockAccessAction> Actions { get; set; } = new List<LockAccessAction>();

        public string LockBarrelDescription { get; set; }
        public string LockName { get; set; }
        public string UserFullName { get; set; }

        public DateTime? After { get; set; }
        public DateTime? Before { get; set; }
    }
}
