/*
 * Holds one calendar's display name, color and calendar id as plain settable values; the timeline
 * keeps a list of these as its stored calendar selection.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        private string _Name;
        private int _Color;
        private string _OutlookCalendarId;

        public string Name
        {
            get => _Name;
            set => _Name = value;
        }

        public int Color
        {
            get => _Color;
            set => _Color = value;
        }

        public string OutlookCalendarId
        {
            get => _OutlookCalendarId;
            set => _OutlookCalendarId = value;
        }
    }
}
