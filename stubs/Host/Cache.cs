// Stand-in of the host's caches: a least-recently-used cache with expiry, and the document cache entry.
using System;
using System.Collections.Generic;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Finkit.ManicTime.Shared
{
    public class LruCache<TKey, TValue>
    {
        private readonly int? maxCount;
        private readonly TimeSpan? expireAfter;
        private readonly bool skipAddResetCount;
        private readonly Dictionary<TKey, (TValue Value, DateTime Added, LinkedListNode<TKey> Node)> entries = new();
        private readonly LinkedList<TKey> order = new();

        public LruCache(int? maxCount = null, TimeSpan? expireAfter = null, bool skipAddResetCount = false)
        {
            this.maxCount = maxCount;
            this.expireAfter = expireAfter;
            this.skipAddResetCount = skipAddResetCount;
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (entries)
                {
                    if (entries.TryGetValue(key, out var entry))
                    {
                        entries[key] = (value, DateTime.UtcNow, entry.Node);
                        if (!skipAddResetCount)
                            Touch(entry.Node);
                        return;
                    }
                    entries[key] = (value, DateTime.UtcNow, order.AddFirst(key));
                    if (maxCount != null && entries.Count > maxCount)
                    {
                        entries.Remove(order.Last!.Value);
                        order.RemoveLast();
                    }
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var entry))
                    return default;
                if (expireAfter != null && DateTime.UtcNow - entry.Added > expireAfter)
                {
                    entries.Remove(key);
                    order.Remove(entry.Node);
                    return default;
                }
                Touch(entry.Node);
                return entry.Value;
            }
        }

        private void Touch(LinkedListNode<TKey> node)
        {
            order.Remove(node);
            order.AddFirst(node);
        }
    }

    public static class ObjectExtensions
    {
        public static bool IsNull<T>(this T value) => value == null;

        public static bool IsNotNull<T>(this T value) => value != null;
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>A document found for an application, kept while the application shows the same window.</summary>
    public class DocumentCache
    {
        private static readonly TimeSpan KeepFor = TimeSpan.FromMinutes(1);
        private readonly ApplicationInfo applicationInfo;
        private readonly DateTime created = DateTime.UtcNow;

        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo document, DocumentCacheOption documentCacheOption)
        {
            this.applicationInfo = applicationInfo;
            Document = document;
            DocumentCacheOption = documentCacheOption;
        }

        public DocumentInfo Document { get; }

        public DocumentCacheOption DocumentCacheOption { get; }

        public bool IsUpToDate() => DateTime.UtcNow - created < KeepFor;

        public bool IsMatch(ApplicationInfo application) =>
            application.ProcessId == applicationInfo.ProcessId && application.WindowTitle == applicationInfo.WindowTitle;
    }
}

namespace ManicTime.Api
{
    using System.IO;
    using System.Threading;

    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
