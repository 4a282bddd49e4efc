/*
 * One wizard page that lists Outlook's calendar folders, lets the user check some, and saves them
 * on a new or edited Outlook calendar timeline. OnViewLoaded fetches the folders on a worker
 * thread and pre-checks those the edited timeline already holds. CanMoveToNextPage turns the
 * checked folders into the timeline's calendar list, along with the categories flag, and adds or
 * updates the timeline in the wizard state. It is the last page, so accepting it finishes the
 * wizard.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>Lists Outlook's calendar folders and adds or updates a timeline of the checked ones.</summary>
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        /// <summary>
        /// Starting with an empty array instead of null means CanMoveToNextPage returns false,
        /// rather than throwing, if it is called before loading finishes or after loading fails.
        /// </summary>
        private OutlookCalendarModelItem[] calendars = new OutlookCalendarModelItem[0];
        private bool useCategories;
        private Exception error;

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
        {
            this.timelineFactory = timelineFactory;
            Name = Translation.Current["ManicTime.Plugin.OutlookCalendar.Name"];
        }

        public OutlookCalendarModelItem[] Calendars
        {
            get => calendars;
            set
            {
                calendars = value;
                OnPropertyChanged(nameof(Calendars));
            }
        }

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                error = value;
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged(nameof(Error));
            }
        }

        public override bool IsLastPage => true;

        /// <summary>
        /// async void cannot report errors to a caller, so a failure while reading the folders is
        /// caught below and shown through Error.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            IsRefreshing = true;
            try
            {
                var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                // Task.Run keeps the folder enumeration off the UI thread, so the page stays
                // responsive while Outlook is queried.
                var folders = await Task.Run(OutlookCalendarImporter.GetAllCalendarFolders);
                Calendars = folders.Select(folder => new OutlookCalendarModelItem
                {
                    OutlookCalendarFolder = folder,
                    IsChecked = timeline?.OutlookCalendars.Any(c => c.OutlookCalendarId == folder.Id) == true
                }).ToArray();
                UseCategories = timeline?.UseCategories == true;
            }
            catch (Exception exception)
            {
                Error = exception;
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            var checkedFolders = Calendars.Where(c => c.IsChecked).Select(c => c.OutlookCalendarFolder).ToArray();
            // With no folder checked there is nothing to import, so the page will not finish.
            if (!checkedFolders.Any())
                return Task.FromResult(false);

            var timeline = (OutlookCalendarTimeline)(State.EditedTimeline ??
                timelineFactory.Create(OutlookCalendarPlugin.SourceTypeName, OutlookCalendarPlugin.TimelineTypeName));
            // The list is rebuilt from the checked folders, so unchecked calendars drop out and
            // each name is taken fresh from its folder.
            timeline.OutlookCalendars = checkedFolders.Select(folder => new OutlookCalendar
            {
                Name = folder.Name,
                OutlookCalendarId = folder.Id,
                Color = RandomColorGenerator.GetRandomColor(folder.Name)
            }).ToList();
            timeline.UseCategories = UseCategories;

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
            return Task.FromResult(true);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;
    }
}
