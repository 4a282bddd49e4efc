/*
 * A calendar shown as a checkable row in the wizard's list. Only IsChecked raises PropertyChanged,
 * and only when its value really changes. Changes to Summary, Id, Description and BackgroundColor
 * are not announced, so a bound view does not show later changes to them.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>A calendar of the account, as the wizard lists it.</summary>
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool _IsChecked;

        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                if (_IsChecked == value)
                    return;

                _IsChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public string Summary { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        public SolidColorBrush BackgroundColor { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
