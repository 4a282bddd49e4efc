/*
 * Turns an Outlook calendar timeline into activities one day at a time, newest day first. For each
 * day it asks OutlookCalendarImporter.GetEvents for that day's events, using the configured day
 * start shift to set the day's bounds. The entity factory creates each Group and Activity for this
 * timeline. Within a day, activities are yielded by descending end time.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query, bool matchAll)
        {
            // The shift is read once per enumeration, so every day in the range uses the same
            // value.
            var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
            // Walks backwards and includes both ends: startDate 5, endDate 7 gives days 7, 6 and
            // 5. If startDate is greater than endDate, nothing is yielded.
            for (int day = endDate; day >= startDate; day--)
            {
                // The cast throws if the timeline is not an OutlookCalendarTimeline. Because this
                // is an iterator, that only happens once enumeration starts.
                var timelineAsOutlookCalendars = (OutlookCalendarTimeline)timeline;
                // The window runs from the shifted start of this day to the shifted start of the
                // next day.
                var activities = OutlookCalendarImporter.GetEvents(
                    timelineAsOutlookCalendars.OutlookCalendars,
                    timelineAsOutlookCalendars.UseCategories,
                    () => this.timelineEntityFactory.Create<Group>(timelineAsOutlookCalendars),
                    () => this.timelineEntityFactory.Create<Activity>(timelineAsOutlookCalendars),
                    WindowsDayStartShiftHelper.AsStartDateTime(day, (TimeSpan)dayStartShift),
                    WindowsDayStartShiftHelper.AsStartDateTime(day + 1, (TimeSpan)dayStartShift),
                    (TimeSpan)dayStartShift);
                foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
