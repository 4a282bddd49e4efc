/*
 * Pairs one calendar folder with a checked flag for a selectable list. Each setter raises
 * PropertyChanged only when the new value differs from the current one, so bound views refresh
 * only on real changes.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _IsChecked;
        private OutlookCalendarFolder _OutlookCalendarFolder;

        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                // Returning early means setting the same value again raises no notification.
                if (_IsChecked == value)
                    return;

                _IsChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => _OutlookCalendarFolder;
            set
            {
                // The folder comparison uses ==, so the result depends on the equality that the
                // folder type defines.
                if (_OutlookCalendarFolder == value)
                    return;

                _OutlookCalendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }

        /// <summary>
        /// Both setters pass nameof values, so renaming a property keeps the notification name in
        /// step.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region INotifyPropertyChanged Implementation
        // Empty delegate avoids a null reference check on every call to OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion
    }
}
