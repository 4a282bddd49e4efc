/*
 * Loads Outlook calendar events for a day view on a queued background work item and returns
 * control at once. Timelines are imported one by one, and each is reported through its own
 * onLoadComplete call. That call carries a single-entry dictionary holding the events between
 * fromLocalTime and toLocalTime, with no folders. If a timeline fails, it is logged and reported
 * with a null result and the exception, and the remaining timelines still load.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Loads the day view of Outlook calendar timelines.<br/>
    /// Outlook calendar import is slow, this makes it fetch work in background threads.
    /// </summary>
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // This does work for it in backround thread and then finally pass to ManicTime for display.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var timelineAsOutlookCalendars = (OutlookCalendarTimeline)timeline;
                            // ToDictionary runs the value lambda before onLoadComplete is called,
                            // so an exception thrown during import reaches the inner catch for
                            // this timeline only.
                            onLoadComplete(new[] { timeline }.ToDictionary(
                                a => a,
                                a =>
                                {
                                    var outlookCalendars = timelineAsOutlookCalendars.OutlookCalendars;
                                    var useCategories = timelineAsOutlookCalendars.UseCategories;
                                    // The settings snapshot is taken again for each timeline.
                                    var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
                                    // These local functions give the importer a new Group or
                                    // Activity tied to this timeline on every call.
                                    Group GetGroup() => this.timelineEntityFactory.Create<Group>(timelineAsOutlookCalendars);
                                    Activity GetActivity() => this.timelineEntityFactory.Create<Activity>(timelineAsOutlookCalendars);
                                    return new DayViewLoadResult(OutlookCalendarImporter.GetEvents(outlookCalendars, useCategories, GetGroup, GetActivity, fromLocalTime, toLocalTime, (TimeSpan)dayStartShift), new Folder[0], null);
                                }),
                                null);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.WriteError(ex);
                            // If onLoadComplete itself threw in the try block, this reports the
                            // same timeline a second time, now with a null result.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Reached only when the inner handling throws, for example when onLoadComplete
                    // fails again inside the inner catch. Every timeline is then reported as null,
                    // including timelines that were already delivered.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
