// Stand-in of the host's registries: they keep what plug-ins register and hand it back by name.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client
{
    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);

        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);

        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.PluginManager
{
    public class TimelineRegistry : ISourceTypeRegistry, ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new();
        private readonly Dictionary<string, Func<Activity>> activityFactories = new();

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) =>
            AddTimelineViewModelFactories[sourceTypeName] = createViewModel;

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) =>
            timelineFactories[timelineTypeName] = createTimeline;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createActivity) where T : Activity =>
            activityFactories[timelineTypeName] = createActivity;

        public Timeline Create(string sourceTypeName, string timelineTypeName)
        {
            var timeline = timelineFactories[timelineTypeName]();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }

        /// <summary>Creates the group, or the activity type registered for the timeline's type.</summary>
        public T Create<T>(Timeline timeline) where T : class
        {
            if (typeof(T) == typeof(Group))
                return (T)(object)new Group();
            return (T)(object)activityFactories[timeline.TimelineType.TypeName]();
        }
    }

    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => Finkit.ManicTime.Common.Localization.Translation.Current[key];
    }

    /// <summary>Timelines here keep their passwords as given.</summary>
    public class PlainPasswords : IPE
    {
        public string Decrypt(string protectedText) => protectedText;
    }
}
