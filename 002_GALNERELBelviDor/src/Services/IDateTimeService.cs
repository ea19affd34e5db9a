using System;

namespace GALNEREL.BelviDor.Services
{
    /// <summary>
    /// Defines members for a date time service.
    /// </summary>
    public interface IDateTimeService
    {
        /// <summary>
        /// Gets the current date and time.
        /// </summary>
        DateTime CurrentDateTime { get; }
        /// <summary>
        /// Gets the current Unix timestamp.
        /// </summary>
        long CurrentUnixTimestamp { get; }
        /// <summary>
        /// Gets the current week number.
        /// </summary>
        int CurrentWeekNumber { get; }
        /// <summary>
        /// Gets the current year.
        /// </summary>
        int CurrentYear { get; }
        /// <summary>
        /// Gets the human readable name of the current date and time format.
        /// </summary>
        string DateTimeFormatName { get; }
        /// <summary>
        /// Gets the human readable name of the current time zone.
        /// </summary>
        string TimeZoneName { get; }
        /// <summary>
        /// Gets the year of the given date.
        /// </summary>
        /// <param name="dateTime">
        /// The date.
        /// </param>
        /// <returns>
        /// The year of the given date.
        /// </returns>
        int GetYear(DateTime dateTime);
        /// <summary>
        /// Gets the calendar week number of the given date.
        /// </summary>
        /// <param name="dateTime">
        /// The date.
        /// </param>
        /// <returns>
        /// The calendar week number of the given date.
        /// </returns>
        int GetWeekNumber(DateTime dateTime);
        /// <summary>
        /// Gets the number of calendar weeks in the given year.
        /// </summary>
        /// <param name="year">
        /// The year.
        /// </param>
        /// <returns>
        /// The number of calendar weeks in the given year.
        /// </returns>
        int GetWeeksInYear(int year);
    }
}
