/*
 * Registers the Google Calendar plugin when constructed. It first registers a timeline type and
 * the factories for its timelines and entities, then a source type with its day view loader,
 * activity fetcher and add-timeline wizard. The source type name and the timeline type name hold
 * the same string, and the loader and fetcher are registered under the source type name.
 */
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
        private const string NameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(
            Finkit.ManicTime.Plugins.ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            // The display name is fetched through a lambda, so the translation is looked up each
            // time it is asked for. Multiple instances are allowed, so more than one timeline of
            // this type is permitted.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey))
                .WithAllowMultipleInstances(true);
            // Every timeline this factory creates is a GoogleCalendarTimeline, which
            // GoogleCalendarDayViewLoader relies on when it casts the timelines it is asked to
            // load.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, SourceTypeName, TimelineTypeName, (Timeline t) => t.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
            // Unlike the name and the description, which go through lambdas, the help topic and
            // the icon path are translated once, while the plugin is being constructed.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(NameTranslationKey), 50)
                    .WithHelpTopic(translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.HelpUrl"))
                    .WithIcon32Path(translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Icon"))
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Description")));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        }
    }
}
