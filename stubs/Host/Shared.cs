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
