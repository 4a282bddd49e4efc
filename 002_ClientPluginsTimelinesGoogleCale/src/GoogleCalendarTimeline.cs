/*
 * Timeline subtype that keeps its group colour and the list of calendars to show in the base
 * class's Properties collection, keyed by each property's name, instead of in fields of its own.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Timelines.Content;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using Finkit.ManicTime.Common;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get { return GetPropertyValueOrDefault<int>(nameof(GroupColor)); }
            // The setter writes under the same key the getter reads, so a value set here is what
            // the getter returns.
            set { Properties[nameof(GroupColor)] = value; }
        }

        public string[] CalendarsToShow
        {
            get { return GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow)); }
            set { Properties[nameof(CalendarsToShow)] = value; }
        }

        /// <summary>
        /// Passes every argument straight to the base Timeline constructor and adds no setup of its
        /// own.
        /// </summary>
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {

        }
    }
}
