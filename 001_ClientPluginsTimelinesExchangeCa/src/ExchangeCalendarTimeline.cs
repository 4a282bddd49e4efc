/*
 * Describes an Exchange calendar timeline. Its settings are the display color, the Graph access
 * token and its expiry, the serialized token cache and its format name, and the calendar id. They
 * are stored in the base Timeline's Properties collection under localized name strings, not in
 * fields. Each getter reads through GetPropertyValueOrDefault, and each setter writes the same
 * key, so a value that is set is read back under that key.
 */
using System;
using System.Collections.Concurrent;
using ClientPlugins.Timelines.ExchangeCalendar.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get => GetPropertyValueOrDefault<int>(Strings.SourceTimeline_Color_PropertyName);
            set => Properties[Strings.SourceTimeline_Color_PropertyName] = value;
        }

        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>(Strings.SourceTimeline_AccessToken_PropertyName);
            set => Properties[Strings.SourceTimeline_AccessToken_PropertyName] = value;
        }
        
        /// <summary>
        /// This is an int array, while the authentication code keeps the cache as bytes, so copying
        /// between the two needs an element-wise conversion.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>(Strings.SourceTimeline_SerializedTokenCache_PropertyName);
            set => Properties[Strings.SourceTimeline_SerializedTokenCache_PropertyName] = value;
        }
        
        /// <summary>
        /// Kept as a string, so callers format and parse the expiry time themselves.
        /// </summary>
        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>(Strings.SourceTimeline_ValidUntilUtc_PropertyName);
            set => Properties[Strings.SourceTimeline_ValidUntilUtc_PropertyName] = value;
        }

        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>(Strings.SourceTimeline_SerializedTokenCacheFormat_PropertyName);
            set => Properties[Strings.SourceTimeline_SerializedTokenCacheFormat_PropertyName] = value;
        }

        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>(Strings.SourceTimeline_ExchangeCalendarId_PropertyName);
            set => Properties[Strings.SourceTimeline_ExchangeCalendarId_PropertyName] = value;
        }

        /// <summary>
        /// Adds no state of its own; all arguments go straight to the base constructor.
        /// </summary>
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
