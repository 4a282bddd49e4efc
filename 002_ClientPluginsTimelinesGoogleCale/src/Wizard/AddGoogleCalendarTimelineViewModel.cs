/*
 * Drives a one-page wizard for creating or editing a Google Calendar timeline: the user
 * authorizes, the view model loads the account's calendar list, and on finish the checked
 * calendars are written into a new or existing timeline. For a new timeline, OnAuthorize gets
 * credentials under a freshly generated key, then RefreshCalendarList loads calendars with that
 * same key. An edited timeline skips authorization, loads with its stored key and prechecks its
 * saved calendars. CanMoveToNextPage runs RetrievingResult on the UI dispatcher, which validates
 * the selection and passes the timeline to the wizard state's add or update callback. A
 * cancellation source shared by OnAuthorize and OnCancel lets the user abort a pending
 * authorization.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;

        public DelegateCommand AuthorizeCommand { get; private set; }

        // This is graphically used as Timeline name too
        public string Title
        {
            get => title;
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;

                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful and ShowCancelButton are also re-announced, so bindings
                // that read them are re-evaluated whenever the status panel is shown or hidden.
                OnPropertyChanged(nameof(ConnectionSuccessful));
                OnPropertyChanged(nameof(ShowCancelButton));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value) return;
                error = value;

                // Each change of value, including a reset to null, is handed to
                // ViewHelper.ShowError with the window host before listeners are notified.
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged(nameof(Error));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value) return;
                calendarList = value;

                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value) return;
                calendarListVisible = value;

                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public bool ConnectionSuccessful
        {
            get
            {
                // Success is judged only once there is something to judge, either an edited
                // timeline or obtained credentials. Before authorization a new timeline reports
                // true, so no failure is shown even if Error is set.
                if (State.EditedTimeline != null || userCredentials != null) return Error == null;
                return true;
            }
        }

        /// <summary>
        /// Generated once per instance. It keys the credential request and the calendar lookup, and
        /// it becomes the new timeline's TimelineKey, so the saved timeline matches the credentials
        /// obtained here.
        /// </summary>
        private readonly string timelineKey = Guid.NewGuid().ToString();
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private Google.Apis.Auth.OAuth2.UserCredential userCredentials;
        /// <summary>
        /// Non-null only while credentials are being requested; OnCancel uses that to decide
        /// whether anything can be aborted.
        /// </summary>
        private CancellationTokenSource cancelRetrieveListSource;

        public AddGoogleCalendarTimelineViewModel(
            ITimelineFactory timelineFactory,
            GoogleCalendarService googleCalendarService
        )
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Name = Translation.Current["JL.GoogleTimeline.EditTimeline.Name"];
            Title = Translation.Current["JL.GoogleTimeline.EditTimeline.Name"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isNewTimeline = State.EditedTimeline is null;

            if (!isNewTimeline)
            {
                Title = !string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? State.EditedTimeline.DisplayName : Translation.Current["JL.GoogleTimeline.EditTimeline.DefaultName"];

                await RefreshCalendarList();
            }

            // Only new timelines can authorize; an existing one reuses the credentials stored
            // under its own TimelineKey.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        private async void OnAuthorize()
        {
            IsRefreshing = true;
            Error = null;

            // ReSharper disable once PossibleIntendedRethrow
            try
            {
                cancelRetrieveListSource = new CancellationTokenSource();
                ShowCancelButton = true;

                await RetrieveCredentials(cancelRetrieveListSource.Token);
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception exception)
            {
                // Clearing credentials on failure makes RetrievingResult refuse to create a new
                // timeline.
                userCredentials = null;
                Error = exception;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Dropping the source means a later OnCancel no longer cancels or closes the
                // window.
                cancelRetrieveListSource = null;
            }

            try
            {
                // The list refresh runs even after a cancelled or failed authorization. Its
                // exceptions are caught here because nothing could observe them escaping an async
                // void method.
                await RefreshCalendarList();
            }
            catch (Exception exception)
            {
                Error = exception;
            }

            // ConnectionSuccessful is computed and userCredentials has no notifying setter, so the
            // change must be raised by hand.
            OnPropertyChanged(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }

        private async Task<bool> RetrieveCredentials(CancellationToken ct)
        {
            userCredentials = await googleCalendarService.GetCredentialsAsync(timelineKey, ct);
            return userCredentials != null;
        }

        private async Task RefreshCalendarList()
        {
            // Null for a new timeline, which selects the lookup by this instance's generated key.
            var timeline = (GoogleCalendarTimeline) State.EditedTimeline;

            if (timeline is null)
            {
                CalendarList = await googleCalendarService.GetCalendarList(timelineKey);
            }
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(timeline.TimelineKey);

                if (timeline.CalendarsToShow != null)
                {
                    // Prechecks previously saved calendars. For example, with saved ids {a, c} and
                    // a list a, b, c, items a and c become checked and b stays as returned.
                    CalendarList.Each(calendarListItem =>
                    {
                        if (timeline.CalendarsToShow.Contains(calendarListItem.Id))
                        {
                            calendarListItem.IsChecked = true;
                        }
                    });
                }
            }

            CalendarListVisible = true;
        }

        private bool RetrievingUiThread() => Application.Current.Dispatcher.Invoke(RetrievingResult);

        public override async Task<bool> CanMoveToNextPage()
        {
            // Starts a pool task that blocks on a dispatcher call, so RetrievingResult always runs
            // on the UI thread, where it sets bound properties and may show an error dialog.
            return await Task.Factory.StartNew(RetrievingUiThread);
        }

        private bool RetrievingResult()
        {
            // Hidden first; it is shown again only when validation fails.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline savedTimeline;

            if (State.EditedTimeline is null)
            {
                // A new timeline cannot be saved without credentials; this returns false without
                // setting Error.
                if (userCredentials is null) return false;

                savedTimeline = (GoogleCalendarTimeline) timelineFactory.Create(
                    GoogleCalendarPlugin.SourceTypeName,
                    GoogleCalendarPlugin.TimelineTypeName);
                savedTimeline.SourceAddress = "";
                savedTimeline.TimelineKey = timelineKey;
                savedTimeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
            }
            else
            {
                savedTimeline = (GoogleCalendarTimeline) State.EditedTimeline;
            }

            savedTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["JL.GoogleTimeline.EditTimeline.DefaultName"];
            // The timeline is set to update every minute, whether it is new or edited.
            savedTimeline.UpdateInterval = TimeSpan.FromMinutes(1);

            // A missing list counts as empty and so ends in the no-calendar error below.
            var calendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(a => a.IsChecked).ToArray();

            if (!calendars.Any())
            {
                Error = new ArgumentException("JL.GoogleTimeline.EditTimeline.ErrorNoCalendarSelected");
                ConnectionStatusVisible = true;

                return false;
            }

            // Only the ids of the checked calendars are stored, replacing any earlier selection.
            savedTimeline.CalendarsToShow = calendars.Select(a => a.Id).ToArray();

            // The same object goes to AddTimeline when new and to UpdateTimeline when edited.
            if (State.EditedTimeline is null) State.AddTimeline.Invoke(savedTimeline);
            else State.UpdateTimeline.Invoke(savedTimeline);

            return true;
        }
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;
        /// <summary>
        /// With no next page, passing CanMoveToNextPage finishes the wizard.
        /// </summary>
        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Cancel only does something here during authorization: it stops the credential
            // request and asks for the window to close.
            if (cancelRetrieveListSource != null)
            {
                cancelRetrieveListSource.Cancel();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }
    }
}
