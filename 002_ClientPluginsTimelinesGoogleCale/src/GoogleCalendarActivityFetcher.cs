/*
 * Supplies a timeline's activities by asking the Google Calendar importer for events one day at a
 * time, from the end day back to the start day, with each day's activities yielded latest-ending
 * first so callers get them newest first. Day boundaries follow the user's day start shift, and
 * groups and activities are created through the entity factory for the requested timeline.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAll)
        {
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            // The timeline passed in must be a GoogleCalendarTimeline, or this cast throws.
            var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;

            var groupFactory = new System.Func<Group>(() => _timelineEntityFactory.Create<Group>(timeline));
            var activityFactory = new System.Func<Activity>(() => _timelineEntityFactory.Create<Activity>(timeline));

            // For startDate 10 and endDate 12, days 12, 11 and 10 are queried in that order, each
            // spanning its shifted start up to the next day's shifted start; if startDate exceeds
            // endDate nothing is yielded.
            for (var day = endDate; day >= startDate; day--)
            {
                var events = _googleCalendarImporter.GetEvents(
                    googleCalendarTimeline.TimelineKey,
                    groupFactory,
                    activityFactory,
                    googleCalendarTimeline.CalendarsToShow,
                    day.AsStartDateTime((System.TimeSpan)dayStartShift),
                    (day + 1).AsStartDateTime((System.TimeSpan)dayStartShift));

                foreach (var activity in events
                    .OrderByDescending(a => a.EndTime))
                {
                    // Because this is an iterator, the importer is called only as the caller
                    // enumerates, so stopping early skips the older days.
                    yield return activity;
                }
            }
        }
    }
}
