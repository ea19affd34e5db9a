using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.AccessRights
{
    /// <summary>
    /// Transport object containing the data to be updated for an access right. Start and End
    /// bound the whole validity, DayStartTime and DayEndTime bound each day, and the weekday flags
    /// choose the days.
    /// </summary>
    public class UpdateAccessRightDto
    {
        public string Name { get; set; }
        public uint OfflineAvailability { get; set; }
        public bool OnMonday { get; set; }
        public bool OnTuesday { get; set; }
        public bool OnWednesday { get; set; }
        public bool OnThursday { get; set; }
        public bool OnFriday { get; set; }
        public bool OnSaturday { get; set; }
        public bool OnSunday { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan? DayStartTime { get; set; }
        public TimeSpan? DayEndTime { get; set; }
    }
}
