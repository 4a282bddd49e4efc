// Stand-in of the host SDK's add-timeline wizard, view and localization types that the plug-ins call.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Finkit.ManicTime.DesktopClient.Shared.ViewModels;
using Finkit.ManicTime.Plugins.Timelines.Wizard.AddTimeline;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.DesktopClient.Shared.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Finkit.ManicTime.Plugins.Timelines.Wizard.AddTimeline
{
    /// <summary>The window that shows a wizard page.</summary>
    public interface IWizardWindowHost
    {
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public Action<Timeline> AddTimeline { get; set; }
        public Action<Timeline> UpdateTimeline { get; set; }
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }

    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public abstract class WizardModel<TState> : ViewModelBase
    {
        public TState State { get; set; }
        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public IWizardWindowHost WindowHost { get; set; }
        private bool isRefreshing;
        private bool showCancelButton;

        /// <summary>Whether the page is busy; the host shows it as a progress indicator.</summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>Whether the host offers a button that cancels the page's work.</summary>
        public bool ShowCancelButton
        {
            get => showCancelButton;
            set
            {
                showCancelButton = value;
                OnPropertyChanged(nameof(ShowCancelButton));
            }
        }

        public event Action<MessageButtons> CloseRequested;

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool canExecute = true;

        public DelegateCommand(Action execute) => this.execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter) => canExecute;

        public void Execute(object parameter) => execute();
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>The host's translations: none are loaded here, so each key stands for itself.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/timelines/exchange";
        public const string HelpAddGoogleTimeline = "help/timelines/google";
    }

    public static class ViewHelper
    {
        public static void ShowError(IWizardWindowHost windowHost, Exception error)
        {
            if (error != null)
                ApplicationLog.WriteError(error);
        }
    }
}
