/*
 * Streams calendar activities for a timeline one day at a time, from endDate back to startDate, so
 * the newest day comes first. For each day it builds fresh source data whose group and activity
 * factories are tied to the requested timeline. That data is bounded by the day's start and the
 * next day's start under the global day start shift, and the method yields whatever the calendar
 * service returns for that window. As an iterator, it makes no service call until the caller
 * enumerates, and then one call per day.
 */
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    // Activity fetcher: returns activities for this timeline
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        readonly ITimelineEntityFactory _timelineEntityFactory;
        readonly Office365Credentials _credentials;
        readonly Office365CalendarService _office365CalenderService;
        readonly IPE _ipe;
        readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(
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

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAll)
        {
            // to get day start shift
            var dayStartShift = _globalAppSettings.DayStartShift;
            // Days are integer day numbers: startDate 10 and endDate 12 request days 12, 11, then
            // 10, while a startDate above endDate yields nothing.
            for (var day = endDate; day >= startDate; day--)
            {
                var exchangeCalendarSourceData = new ExchangeCalendarSourceData(() => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline));
                exchangeCalendarSourceData.StartDate = day.AsStartDateTime(dayStartShift);
                // The window ends where the next day's shifted start begins, so adjacent days
                // share a boundary instead of leaving a gap.
                exchangeCalendarSourceData.EndDate = (day + 1).AsStartDateTime(dayStartShift);
                // The timeline passed in is expected to be an ExchangeCalendarTimeline, because
                // the service reads it from the source data.
                exchangeCalendarSourceData.Timeline = (ExchangeCalendarTimeline)timeline;

                foreach (Activity calendarEvent in _office365CalenderService.GetCalendarEvents(exchangeCalendarSourceData, _credentials, dayStartShift))
                {
                    yield return calendarEvent;
                }
            }
        }
    }
}
