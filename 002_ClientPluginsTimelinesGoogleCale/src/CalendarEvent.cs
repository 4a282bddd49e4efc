/*
 * Converts a Google Calendar API event into a plain event with local start and end times. An
 * all-day event is detected by a date-only start and keeps that date at midnight with an
 * unspecified kind. A timed event is parsed from its raw text. If that text has no offset, it is
 * read in the event's own time zone, or else the calendar's, and then converted to the machine's
 * local time.
 */
using System;
using System.Globalization;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public bool IsAllDay { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// An event with its times in local time; an all-day event keeps its dates, a time without an offset
        /// is in the event's or else the calendar's time zone.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event googleEvent, string calendarTimeZone)
        {
            return new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Location = googleEvent.Location,
                Description = googleEvent.Description,
                IsAllDay = googleEvent.Start?.Date != null,
                StartTime = ToLocalTime(googleEvent.Start, calendarTimeZone),
                EndTime = ToLocalTime(googleEvent.End, calendarTimeZone)
            };
        }

        private static DateTime ToLocalTime(EventDateTime time, string calendarTimeZone)
        {
            if (time.Date != null)
                return DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // AssumeUniversal only matters for text without an offset. In that case
            // parsed.DateTime still holds the wall-clock time that the zone conversion below
            // reads.
            var parsed = DateTimeOffset.Parse(time.DateTimeRaw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            var timeZoneId = time.TimeZone ?? calendarTimeZone;
            // If the text has an offset, the parsed value is already an exact instant. If no zone
            // is known, it was taken as UTC. Either way it converts straight to local time.
            if (HasOffset(time.DateTimeRaw) || timeZoneId == null)
                return parsed.LocalDateTime;

            var zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            // The wall-clock time is read as a time in the given zone. For example, 09:00 in a
            // zone at UTC+2 becomes 07:00 UTC, then machine local time. An unknown zone id throws
            // TimeZoneNotFoundException.
            return TimeZoneInfo.ConvertTimeToUtc(parsed.DateTime, zone).ToLocalTime();
        }

        /// <summary>
        /// A trailing Z counts as an offset, and so does a plus or minus after the T. In
        /// ...T10:00:00 the only hyphens are in the date part, before the T, so the result is
        /// false. ...T10:00:00+02:00 has a plus after the T, so the result is true.
        /// </summary>
        private static bool HasOffset(string dateTime) =>
            dateTime.EndsWith("Z", StringComparison.OrdinalIgnoreCase) || dateTime.LastIndexOfAny(new[] { '+', '-' }) > dateTime.IndexOf('T');
    }
}
