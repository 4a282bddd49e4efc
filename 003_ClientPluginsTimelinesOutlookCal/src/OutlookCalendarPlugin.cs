/*
 * Registers the Outlook calendar timeline and source type with the host when the plugin object is
 * built, so all the work happens in the constructor using the injected registries. The timeline
 * type and the source type use the same key string and the same translated name. Any lookup by
 * that key reaches the loader, the activity fetcher and the add-timeline wizard factory registered
 * here.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            OutlookCalendarDayViewLoader loader,
            Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
            OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            // The type is built once and captured by the factory lambda below, so every timeline
            // it creates shares this instance. The name is passed as a lambda, so the translation
            // is looked up each time it is needed.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey))
                .WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new OutlookCalendarTimeline(timelineType, "", "", timeline => timeline.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Entities stored on this timeline type are created as SingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameTranslationKey), 50));
            // The wizard view model is handed over as a factory rather than an instance, so the
            // registry decides when one is created.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
        }
    }
}
