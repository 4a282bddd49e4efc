// Stand-in of the host's application settings: values by name, snapshots, and subscribers told of changes.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string name);
    }

    public class GlobalAppSettings
    {
        private readonly Dictionary<string, object> values = new();
        private readonly List<Action<IGlobalAppSettingsSnapshot>> subscribers = new();

        public GlobalAppSettings(string dataDir)
        {
            values[nameof(GlobalAppSettingsSnapshotDirExtensions.DataDir)] = dataDir;
            values[nameof(DayStartShift)] = TimeSpan.Zero;
        }

        public TimeSpan DayStartShift => GetSnapshot().Get<TimeSpan>(nameof(DayStartShift));

        public IGlobalAppSettingsSnapshot GetSnapshot(string profile = null, bool refresh = false)
        {
            lock (values)
                return new Snapshot(new Dictionary<string, object>(values));
        }

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChange)
        {
            lock (subscribers)
                subscribers.Add(onChange);
            return new Subscription(() => { lock (subscribers) subscribers.Remove(onChange); });
        }

        public void Set(string name, object value)
        {
            lock (values)
                values[name] = value;
            Action<IGlobalAppSettingsSnapshot>[] toTell;
            lock (subscribers)
                toTell = subscribers.ToArray();
            var snapshot = GetSnapshot();
            foreach (var subscriber in toTell)
                subscriber(snapshot);
        }

        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly Dictionary<string, object> values;

            public Snapshot(Dictionary<string, object> values) => this.values = values;

            public T Get<T>(string name) => values.TryGetValue(name, out var value) && value is T t ? t : default;
        }

        private class Subscription : IDisposable
        {
            private readonly Action dispose;

            public Subscription(Action dispose) => this.dispose = dispose;

            public void Dispose() => dispose();
        }
    }

    public static class GlobalAppSettingsSnapshotDirExtensions
    {
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>(nameof(DataDir));
    }

    public class GlobalSettingsUi
    {
        public bool? JumpListRecentFilesEnabled { get; set; }
    }
}
