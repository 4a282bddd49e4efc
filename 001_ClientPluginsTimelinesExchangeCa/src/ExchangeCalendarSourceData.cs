using System;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>What to load: the timeline, the range, and how to make its groups and activities.</summary>
public class ExchangeCalendarSourceData
{
    public ExchangeCalendarSourceData(Func<Group> getNewGroup, Func<Activity> getNewActivity)
    {
        GetNewGroup = getNewGroup;
        GetNewActivity = getNewActivity;
    }

    public Func<Group> GetNewGroup { get; }
    public Func<Activity> GetNewActivity { get; }
    public ExchangeCalendarTimeline Timeline { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
