// Stand-in of the host SDK's shared helpers that the plug-ins call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) => Write("INFO", message, args);

        public static void WriteError(string message, params object[] args) => Write("ERROR", message, args);

        public static void WriteError(Exception exception) => Write("ERROR", exception.ToString());

        private static void Write(string level, string message, params object[] args)
        {
            Console.Error.WriteLine($"[{level}] " + (args.Length == 0 ? message : string.Format(message, args)));
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringHelper
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] values)
        {
            return values.Any(v => string.Equals(value, v, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class EnumerableExtensions
    {
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<T, TKey, TValue>(this IEnumerable<T> source,
            Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            return new ReadOnlyDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector));
        }
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    using System.Dynamic;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public static class MarshalEx
    {
        // No COM server runs here: it fails as the host does when the program is not running.
        public static object GetActiveObject(string progId)
        {
            throw new COMException($"Operation unavailable: {progId} is not running", unchecked((int)0x800401E3));
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsReflectionDynamic(this object target) => new Wrapper(target);

        private class Wrapper : DynamicObject
        {
            private readonly object target;

            public Wrapper(object target) => this.target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, target, null);
                return true;
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        public static Uri ExtractUrl(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            return Uri.TryCreate(text.Contains("://") ? text : "http://" + text, UriKind.Absolute, out var url) ? url : null;
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    using System.Threading;
    using Finkit.ManicTime.Shared.Logging;

    public static class ThreadHelper
    {
        /// <summary>Runs the work on the thread pool; what it throws is logged.</summary>
        public static void QueueUserWorkItem(Action work)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            });
        }

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;

        /// <summary>The RGB value of a colour written #rrggbb.</summary>
        public static int ToRgb(string hex) => Convert.ToInt32(hex.TrimStart('#'), 16) & 0xFFFFFF;

        /// <summary>The ARGB value, fully opaque, of a colour written #rrggbb.</summary>
        public static int ToArgb(string hex) => unchecked((int)0xFF000000) | ToRgb(hex);
    }

    public static class RandomColorGenerator
    {
        /// <summary>A light colour that is always the same for the same text.</summary>
        public static int GetRandomColor(string text)
        {
            var hash = 2166136261;
            foreach (var c in text ?? "")
                hash = (hash ^ c) * 16777619;
            return ColorHelper.RgbValuesToColor(128 + (int)(hash & 127), 128 + (int)((hash >> 8) & 127), 128 + (int)((hash >> 16) & 127));
        }
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + Environment.NewLine + description;
    }
}

namespace Finkit.ManicTime.Common
{
    public static class DateTimeHelper
    {
        /// <summary>A time as the day view shows it: local time.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) =>
            time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>Protects the passwords that timelines keep.</summary>
    public interface IPE
    {
        string Decrypt(string protectedText);
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    using Finkit.ManicTime.Shared.AppSettings;

    /// <summary>Days as whole numbers (days since 0001-01-01) and the shifted start of each day.</summary>
    public static class DayStartShiftExtensions
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) =>
            new DateTime(day * TimeSpan.TicksPerDay) + dayStartShift;

        /// <summary>The date of the shifted day that holds the time.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan? dayStartShift) =>
            (time - (dayStartShift ?? TimeSpan.Zero)).Date;

        /// <summary>The time moved back by the day start shift, so that a shifted day starts at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        public static TimeSpan? GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.Get<TimeSpan?>("DayStartShift");
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    using Finkit.ManicTime.Shared.DayStartShifting;

    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(int day, TimeSpan dayStartShift) => day.AsStartDateTime(dayStartShift);
    }
}
