/*
 * Code-behind for the wizard view that adds a Google Calendar timeline; the constructor only
 * builds the layout declared in the matching XAML.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.DesktopClient.Shared.ViewModels;
using Finkit.ManicTime.Plugins.Timelines.Wizard.AddTimeline;
using System.Windows;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddGoogleCalendarTimelineView.xaml
    /// </summary>
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            // Builds the named XAML elements, so it must run before any code touches them.
            this.InitializeComponent();

        }

    }
}
