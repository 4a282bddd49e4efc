/*
 * Loads calendar activities for the day view away from the caller and reports them through a
 * callback. BeginLoad passes a single work item to ThreadHelper.QueueUserWorkItem. For each
 * requested timeline, that work item asks the calendar service for events between the given local
 * times and stores them as that timeline's result, with no folders. The callback runs from that
 * work item, either with every timeline's result and a null exception, or, if any step throws,
 * with each timeline mapped to null together with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        readonly ITimelineEntityFactory _timelineEntityFactory;
        readonly Office365Credentials _credentials;
        readonly Office365CalendarService _office365CalenderService;
        readonly IPE _ipe;
        readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE ipe,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    var results = new Dictionary<Timeline, DayViewLoadResult>();
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        var exchangeCalendarSourceData = new ExchangeCalendarSourceData(() => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline));
                        // The whole from/to range goes to the service in one request per timeline
                        // rather than being split into days, and the day start shift is still
                        // passed along to the service.
                        exchangeCalendarSourceData.StartDate = fromLocalTime;
                        exchangeCalendarSourceData.EndDate = toLocalTime;
                        exchangeCalendarSourceData.Timeline = (ExchangeCalendarTimeline)timeline;

                        // to get day start shift
                        var dayStartShift = _globalAppSettings.DayStartShift;
                        var events = _office365CalenderService.GetCalendarEvents(exchangeCalendarSourceData, _credentials, dayStartShift);
                        // Materializing here keeps enumeration inside the try, so a failure while
                        // reading a lazily produced sequence is caught below instead of surfacing
                        // later in the view.
                        Activity[] activities = events.ToArray();
                        results[timeline] = new DayViewLoadResult(activities, new Folder[0], null);
                    }
                    onLoadComplete(results, null);
                }
                catch (Exception e)
                {
                    // Results already built are discarded on failure: every requested timeline,
                    // including ones that loaded before the exception, is reported with a null
                    // result.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
