using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using System.ComponentModel;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string PluginName = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(Finkit.ManicTime.Plugins.ITranslator translator)
        {
            TimelineType GitHubTimelineType = new TimelineType(SourceTypeName, translator.GetTranslation(PluginName), translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Description"), translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.HelpUrl"), translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Icon"), translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Logo"), (Timeline t) => t.TimelineType.GetDefaultDisplayName());
            TimelinesProvider.Source = new GoogleCalendarTimeline(GitHubTimelineType, SourceTypeName, TimelineTypeName, (Timeline t) => t.TimelineType.GetDefaultDisplayName());
            GroupsProvider.AddSource(TimelineTypeName, () => new SingleGroupActivity());
        }
    }
}
