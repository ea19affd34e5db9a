/*
 * Supplies the current UTC time, Unix time in milliseconds, calendar year and ISO 8601 week
 * number, plus the number of ISO weeks in a year.
 */
using System;
using System.Globalization;

namespace GALNEREL.BelviDor.Services
{
    public class UtcIso8601DateTimeService : IDateTimeService
    {
        #region IDateTimeService Members

        public DateTime CurrentDateTime
        {
            get { return DateTime.UtcNow; }
        }

        public Int32 CurrentWeekNumber
        {
            get { return this.GetWeekNumber(DateTime.UtcNow); }
        }

        public Int32 CurrentYear
        {
            get { return this.GetYear(DateTime.UtcNow); }
        }

        public Int64 CurrentUnixTimestamp
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        public Int32 GetYear(DateTime dateTime)
        {
            return dateTime.Year;
        }

        // https://support.microsoft.com/en-us/help/196988/how-to-determine-week-numbers-for-dates-
        public Int32 GetWeekNumber(DateTime dateTime)
        {
            // Monday to Wednesday are moved three days forward to Thursday to Saturday of the same
            // Monday-based week. For those days the FirstFourDayWeek rule then gives the ISO week,
            // which it may otherwise miss near the end of a year.
            DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(dateTime);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                dateTime = dateTime.AddDays(3);
            }

            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        public Int32 GetWeeksInYear(Int32 year)
        {
            // A year has 53 weeks when the value below is 4 for that year or 3 for the year
            // before; otherwise it has 52.
            return WeekdayOfLastDayOfYear(year) == 4 || WeekdayOfLastDayOfYear(year - 1) == 3 ? 53 : 52;
        }

        public String DateTimeFormatName { get; } = "ISO 8601";
        public String TimeZoneName { get; } = "UTC";

        #endregion

        private Int32 WeekdayOfLastDayOfYear(Int32 year)
        {
            // Adds the Gregorian leap-day corrections to the year and reduces the sum modulo 7 to
            // a weekday index.
            return (year + (year / 4) - (year / 100) + (year / 400)) % 7;
        }
    }
}
