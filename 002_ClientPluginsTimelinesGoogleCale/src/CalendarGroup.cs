namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>The events of one calendar, shown as one group.</summary>
    public class CalendarGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; }
    }
}
