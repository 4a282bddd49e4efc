using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System.ComponentModel;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string PluginName = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(
            Finkit.ManicTime.Plugins.ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            TimelineType GitHubTimelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginName))
                .WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(GitHubTimelineType, SourceTypeName, TimelineTypeName, (Timeline t) => t.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(GitHubTimelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(PluginName), 50)
                    .WithHelpTopic(translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.HelpUrl"))
                    .WithIcon32Path(translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Icon"))
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Description")));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        }
    }
}
