/*
 * Turns Google Calendar events into ManicTime activities for one time range. It blocks on
 * GoogleCalendarService for the selected calendars, builds one group per calendar from its title,
 * color and id, and builds one activity per timed event that overlaps the range. Groups and
 * activities come from the caller's factory delegates.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // Reading Result waits for the service call on the current thread; a failed call
            // surfaces here as an AggregateException for the caller to handle.
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result.SelectMany(a => {
                var group = createGroup();
                var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
                group.DisplayName = a.Title;
                group.DisplayKey = group.DisplayName;
                group.Color = a.Color;
                group.SourceId = a.Id;
                // All-day events are dropped. An event is kept when it ends after the range start
                // and starts before the range end, with both bounds first adjusted by the
                // day-start shift from the app settings.
                return a.CalendarEvents.Where(ce => !ce.IsAllDay && ce.EndTime.FromUnshiftedDateTime() > from.AsStartDate(dayStartShift) && ce.StartTime.FromUnshiftedDateTime() < to.AsStartDate(dayStartShift)).Select(ce => {
                    var activity = createActivity();
                    activity.SourceId = ce.Id;
                    // The location is appended in parentheses with no space between, so a summary
                    // of Standup and a location of Room 2 give Standup(Room 2).
                    activity.DisplayName = ce.Summary + (!string.IsNullOrEmpty(ce.Location) ? $"({ce.Location})" : "");
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(ce.Description);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(ce.Description);
                    activity.Group = group;
                    if (ce.IsAllDay)
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = true;
                    }
                    else
                    {
                        // Times are clamped to the range, so a range of 09:00 to 17:00 and an
                        // event from 08:30 to 10:00 give an activity from 09:00 to 10:00.
                        activity.StartTime = from > ce.StartTime ? from : ce.StartTime;
                        activity.EndTime = to < ce.EndTime ? to : ce.EndTime;
                    }
                    return activity;
                });
                }).ToArray();
        }
    }
}
