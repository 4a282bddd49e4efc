using System;
using System.ComponentModel;
using System.Threading;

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
                if (_OutlookCalendarFolder == value)
                    return;

                _OutlookCalendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region INotifyPropertyChanged Implementation
        // Empty delegate avoids a null reference check on every call to OnPropertyChanged
        private PropertyChangedEventHandler _PropertyChanged = delegate { };

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler1 = _PropertyChanged;
                PropertyChangedEventHandler handler2;

                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    handler1 = Interlocked.CompareExchange( ref _PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
            remove
            {
                PropertyChangedEventHandler handler1 = _PropertyChanged;
                PropertyChangedEventHandler handler2;

                do
                {
                    handler2 = handler1;
                    var handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    handler1 = Interlocked.CompareExchange(ref _PropertyChanged, handler3, handler2);
                }
                while (handler1 != handler2);
            }
        }
        #endregion
    }
}
