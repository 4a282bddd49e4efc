namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        private string _Name;
        private int _Color;
        private string _CalendarBookId;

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
            get => _CalendarBookId;
            set => _CalendarBookId = value;
        }
    }
}
