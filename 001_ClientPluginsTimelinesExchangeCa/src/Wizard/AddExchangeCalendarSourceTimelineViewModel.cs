/*
 * One wizard page that signs in to Office 365, then creates a new Exchange calendar timeline or
 * updates the edited one. The sign-in command fills the shared Office365Credentials.
 * CanMoveToNextPage then copies the access token, expiry and token cache from those credentials
 * onto the timeline and passes the timeline to the wizard state. A new timeline cannot be added
 * before a successful sign-in, but an edited one can be saved with only a new title.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>Signs in to Office 365 and adds a timeline that keeps the credentials of that sign-in.</summary>
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials credentials;
        private string title;
        private bool signedIn;
        private Exception error;

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Authentication authentication,
            Office365Credentials credentials)
        {
            this.timelineFactory = timelineFactory;
            this.authentication = authentication;
            this.credentials = credentials;

            Name = Translation.Current["ManicTime.Plugin.ExchangeCalendar.Name"];
            Title = Name;
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            SignInCommand = new DelegateCommand(OnSignIn);
        }

        public DelegateCommand SignInCommand { get; }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool SignedIn
        {
            get => signedIn;
            private set
            {
                signedIn = value;
                OnPropertyChanged(nameof(SignedIn));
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

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // A new timeline keeps the plugin's name, set in the constructor, as its default
            // title.
            if (State.EditedTimeline != null)
                Title = State.EditedTimeline.DisplayName;
        }

        /// <summary>
        /// async void suits a command handler, but an exception could not reach any caller, so
        /// every failure is caught here and shown through Error.
        /// </summary>
        private async void OnSignIn()
        {
            IsRefreshing = true;
            try
            {
                await authentication.AuthenticateAsync();
                // Clearing Error after a successful retry drops the failure from the earlier
                // attempt.
                Error = null;
                SignedIn = true;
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
            // A new timeline without a sign-in would have no token, so the page refuses to finish.
            if (State.EditedTimeline == null && !SignedIn)
                return Task.FromResult(false);

            // The cast expects the factory to return an ExchangeCalendarTimeline for these type
            // names; any other type throws InvalidCastException.
            var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline ?? timelineFactory.Create(
                ExchangeCalendarLoaderPluginConstants.SourceTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName));
            timeline.DisplayName = Title;
            // When editing without signing in again, the token data already stored on the timeline
            // is left unchanged.
            if (SignedIn)
            {
                timeline.AccessToken = credentials.AccessToken;
                timeline.ValidUntilUtc = credentials.ValidUntilUtc.ToString("o");
                timeline.SerializedTokenCache = credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
                timeline.SerializedTokenCacheFormat = credentials.SerializedTokenCacheFormat;
            }

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Together with IsLastPage, returning null makes this page end the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;
    }
}
