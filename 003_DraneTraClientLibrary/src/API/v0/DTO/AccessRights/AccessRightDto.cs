using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.AccessRights
{
    /// <summary>
    /// Access right of one user on one lock barrel, as returned by the server, with the audit
    /// fields from ChangeTrackingDto. The nested types are smaller copies that hold only the fields
    /// a listing needs.
    /// </summary>
    public class AccessRightDto : ChangeTrackingDto
    {
        public int AccessRightId { get; set; }
        public string Name { get; set; }
        public UserDto User { get; set; }
        public LockBarrelDto LockBarrel { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan? DayStartTime { get; set; }
        public TimeSpan? DayEndTime { get; set; }
        public bool OnMonday { get; set; }
        public bool OnTuesday { get; set; }
        public bool OnWednesday { get; set; }
        public bool OnThursday { get; set; }
        public bool OnFriday { get; set; }
        public bool OnSaturday { get; set; }
        public bool OnSunday { get; set; }
        public uint OfflineAvailability { get; set; }
        public bool IsDisabled { get; set; }
        public uint CurrentKeyUseCount { get; set; }

        public class UserDto
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        public class LockBarrelDto
        {
            public byte Index { get; set; }
            public string Description { get; set; }
            public LockDto Lock { get; set; }
        }

        public class LockDto
        {
            public string Name { get; set; }
        }
    }
}
