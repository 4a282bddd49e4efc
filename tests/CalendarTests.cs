/*
 * Runs the Google and Exchange calendar plug-ins against a local calendar API server and checks
 * their day view, their search and the add-timeline wizards they register with the host.
 * CalendarHost writes the events to a JSON file, starts the server on a free loopback port, sets
 * the two API address variables and loads three plug-in assemblies, all once, on the first use of
 * Host. Each test builds a timeline through the host's factory and sets its credentials on it. It
 * then reads activities either through the source type's day-view loader, whose callback is
 * awaited, or through its activity fetcher, which is enumerated at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalendarServer;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Google.Apis.Calendar.v3.Data;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

/// <summary>One stand-in calendar server for all calendar tests; the services read its address once.</summary>
public static class CalendarHost
{
    /// <summary>
    /// Lazy runs Load only once, on the first read of Host, so the server is running and both
    /// address variables are set before any plug-in service is created.
    /// </summary>
    private static readonly Lazy<PluginHost> Loaded = new(Load);

    /// <summary>
    /// Created when the type is initialized, ahead of Load, so GoogleCalendarTests can store its
    /// token here before the host exists.
    /// </summary>
    public static string ContentDir { get; } = Directory.CreateTempSubdirectory().FullName;

    public static PluginHost Host => Loaded.Value;

    private static PluginHost Load()
    {
        // Google events carry a Z offset except the "home" ones, which are read in that calendar's
        // own zone. The Graph events are given in UTC, and the mailbox zone is Pacific, so an
        // event at 17:00 UTC is expected to show as 09:00 -08:00.
        var dataFile = Path.Combine(ContentDir, "calendars.json");
        File.WriteAllText(dataFile, """
        {
          "google": { "calendars": [
            { "id": "work", "summary": "work", "colorId": "1", "timeZone": "UTC", "events": [
              { "id": "s", "summary": "Standup", "location": "Room 1", "start": { "dateTime": "2026-12-18T09:00:00Z" }, "end": { "dateTime": "2026-12-18T10:00:00Z" } },
              { "id": "n", "summary": "Night", "start": { "dateTime": "2026-12-18T23:00:00Z" }, "end": { "dateTime": "2026-12-19T01:00:00Z" } },
              { "id": "a", "summary": "Away", "start": { "date": "2026-12-18" }, "end": { "date": "2026-12-19" } },
              { "id": "r", "summary": "Review", "start": { "dateTime": "2026-12-19T11:00:00Z" }, "end": { "dateTime": "2026-12-19T12:00:00Z" } } ] },
            { "id": "home", "summary": "home", "colorId": "2", "timeZone": "America/New_York", "events": [
              { "id": "d", "summary": "Dinner", "start": { "dateTime": "2026-12-18T13:00:00" }, "end": { "dateTime": "2026-12-18T14:00:00" } } ] } ] },
          "graph": { "timeZone": "Pacific Standard Time", "events": [
            { "id": "rv", "subject": "Review", "isAllDay": false, "start": { "dateTime": "2026-12-18T17:00:00.0000000", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-18T18:00:00.0000000", "timeZone": "UTC" }, "location": { "displayName": "Room 2" }, "categories": [ "Blue", "Red" ] },
            { "id": "h", "subject": "Holiday", "isAllDay": true, "start": { "dateTime": "2026-12-18T00:00:00.0000000", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-19T00:00:00.0000000", "timeZone": "UTC" }, "location": { "displayName": "" }, "categories": [] },
            { "id": "l", "subject": "Late", "isAllDay": false, "start": { "dateTime": "2026-12-19T07:00:00.0000000", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-19T09:00:00.0000000", "timeZone": "UTC" }, "location": { "displayName": "" }, "categories": [] },
            { "id": "rt", "subject": "Retro", "isAllDay": false, "start": { "dateTime": "2026-12-19T17:00:00.0000000", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-19T18:00:00.0000000", "timeZone": "UTC" }, "location": { "displayName": "" }, "categories": [] } ] }
        }
        """);
        // The listener is bound to port 0, the OS picks a free port, and the listener is stopped
        // again so that the server can bind that port.
        var port = FreePort();
        new CalendarApiServer(dataFile, port);
        // Both variables must be set before the plug-ins are loaded, because the services read the
        // address only once.
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_API_URL", $"http://127.0.0.1:{port}/calendar/v3/");
        Environment.SetEnvironmentVariable("GRAPH_API_URL", $"http://127.0.0.1:{port}/v1.0/");

        var host = new PluginHost();
        // Registered before Load so that the plug-ins find the settings on the content folder
        // among the host services.
        host.HostServices.AddSingleton(new GlobalAppSettings(ContentDir));
        host.Load(typeof(GoogleCalendarPlugin).Assembly, ContentDir);
        host.Load(typeof(ExchangeCalendarPlugin).Assembly, ContentDir);
        host.Load(typeof(ClientPlugins.Timelines.OutlookCalendar.OutlookCalendarPlugin).Assembly, ContentDir);
        return host;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static Timeline Timeline(string type, Action<Timeline> set)
    {
        // The source type name is given as both the source type and the timeline type. The
        // callback then sets the plug-in-specific fields before the timeline is used.
        var timeline = Host.Timelines.Create(type, type);
        set(timeline);
        return timeline;
    }

    public static (Activity[] Activities, Exception Error) DayView(Timeline timeline, string from, string to)
    {
        // BeginLoad reports through a callback, so the result is captured in the closure and the
        // event signals the waiting test thread. The timeline's own timestamp is passed as null.
        var done = new ManualResetEventSlim();
        (Activity[], Exception) result = (null, null);
        Host.Timelines.DayViewLoaders[timeline.SourceTypeName].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
            DateTime.Parse(from), DateTime.Parse(to), (results, error) =>
            {
                // A null entry for the timeline gives null activities here rather than throwing
                // inside the callback.
                result = (results[timeline]?.Activities.ToArray(), error);
                done.Set();
            });
        // A loader that never calls back fails the test after 20 seconds instead of hanging it.
        Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the loader reported nothing");
        return result;
    }

    public static Activity[] Search(Timeline timeline, string from, string to) =>
        Host.Timelines.ActivityFetchers[timeline.SourceTypeName]
            .Enumerate(timeline, Day(from), Day(to), null, false).ToArray();

    /// <summary>
    /// Whole days since DateTime.MinValue: the ticks are divided by TicksPerDay and the remainder
    /// is dropped. So any time within a day gives the same number, and a from equal to to asks for
    /// a single day.
    /// </summary>
    private static int Day(string date) => (int)(DateTime.Parse(date).Ticks / TimeSpan.TicksPerDay);

    /// <summary>
    /// Day of month, hour, minute and UTC offset of the start and the end. For example, "Night 18
    /// 23:00 +00:00-19 00:00 +00:00" means the event is cut off at the next midnight.
    /// </summary>
    public static string Show(Activity a) => $"{a.DisplayName} {a.StartTime:dd HH:mm zzz}-{a.EndTime:dd HH:mm zzz}";
}

public class GoogleCalendarTests
{
    /// <summary>
    /// The same key is used to store the token and as each timeline's TimelineKey, which ties the
    /// timeline to the stored token.
    /// </summary>
    private static readonly string Key = Guid.NewGuid().ToString();

    static GoogleCalendarTests() => GoogleToken.Store(CalendarHost.ContentDir, Key);

    /// <summary>
    /// The factory has to return a GoogleCalendarTimeline for this source type, or the cast throws.
    /// CalendarsToShow lists the calendar ids whose events are read.
    /// </summary>
    private static Timeline Timeline(params string[] calendars) => CalendarHost.Timeline(GoogleCalendarPlugin.SourceTypeName, t =>
    {
        t.TimelineKey = Key;
        ((GoogleCalendarTimeline)t).CalendarsToShow = calendars;
    });

    [Fact]
    public void DayViewShowsTheChosenCalendarsEventsOfTheDayInTheirGroups()
    {
        // Only the "work" calendar is read. Night, 23:00 to 01:00, is expected to be cut at
        // midnight; the all-day Away event and the next day's Review are expected to be missing.
        // The location is appended to the name in parentheses.
        var (activities, error) = CalendarHost.DayView(Timeline("work"), "2026-12-18", "2026-12-19");

        Assert.Null(error);
        Assert.Equal(new[] { "Standup(Room 1) 18 09:00 +00:00-18 10:00 +00:00", "Night 18 23:00 +00:00-19 00:00 +00:00" },
            activities.Select(CalendarHost.Show));
        Assert.Equal(("work", 0xAC725E), (activities[0].Group.DisplayName, activities[0].Group.Color));
    }

    [Fact]
    public void SearchYieldsTheEventsOfEachDay()
    {
        // Two days and two calendars give five activities. Night appears twice, once for each day
        // it spans, and all-day Away is missing. The assertion fixes the exact order the fetcher
        // yields, which is not the order of start times.
        var activities = CalendarHost.Search(Timeline("work", "home"), "2026-12-18", "2026-12-19");

        Assert.Equal(new[] { "Review", "Night", "Night", "Dinner", "Standup(Room 1)" }, activities.Select(a => a.DisplayName));
    }

    [Fact]
    public void CalendarFilterGivesOneGroupPerCalendarInItsColour()
    {
        // Each activity's group is named after its calendar and carries that calendar's colour
        // value, printed here as six hex digits.
        var both = CalendarHost.DayView(Timeline("work", "home"), "2026-12-18", "2026-12-19").Activities;
        Assert.Equal(new[] { "Standup(Room 1) work AC725E", "Night work AC725E", "Dinner home D06B64" },
            both.Select(a => $"{a.DisplayName} {a.Group.DisplayName} {a.Group.Color:X6}"));

        // An id that matches no calendar is expected to give an empty, non-null list.
        Assert.Empty(CalendarHost.DayView(Timeline("elsewhere"), "2026-12-18", "2026-12-19").Activities);
    }

    [Fact]
    public void EventTimesAreLocalAndAllDayEventsKeepTheirDate()
    {
        // The start has no offset, so it is read in the calendar's zone: New York is UTC-5 in that
        // month, so 13:00 becomes 18:00 UTC. The end carries -08:00, which wins over the zone:
        // 14:00 becomes 22:00 UTC.
        var timed = CalendarEvent.FromGoogleEvent(new Event { Start = new EventDateTime { DateTimeRaw = "2026-12-18T13:00:00" },
            End = new EventDateTime { DateTimeRaw = "2026-12-18T14:00:00-08:00" } }, "America/New_York");
        var allDay = CalendarEvent.FromGoogleEvent(new Event { Start = new EventDateTime { Date = "2026-12-18" },
            End = new EventDateTime { Date = "2026-12-19" } }, "America/New_York");

        // Wrapping the results in DateTimeOffset compares instants, so the check holds whatever
        // the local zone of the test machine is.
        Assert.Equal((new DateTimeOffset(2026, 12, 18, 18, 0, 0, TimeSpan.Zero), new DateTimeOffset(2026, 12, 18, 22, 0, 0, TimeSpan.Zero), false),
            (new DateTimeOffset(timed.StartTime), new DateTimeOffset(timed.EndTime), timed.IsAllDay));
        // All-day dates are expected as plain midnights, not shifted by the calendar's zone.
        Assert.Equal((new DateTime(2026, 12, 18), new DateTime(2026, 12, 19), true), (allDay.StartTime, allDay.EndTime, allDay.IsAllDay));
    }
}

public class ExchangeCalendarTests
{
    /// <summary>
    /// The token expires an hour from now and is written as a round-trip ("o") string. An empty
    /// token cache is given, and a null access token builds a timeline without credentials.
    /// </summary>
    private static Timeline Timeline(string accessToken = "token") => CalendarHost.Timeline(ExchangeCalendarLoaderPluginConstants.SourceTypeName, t =>
    {
        var timeline = (ExchangeCalendarTimeline)t;
        timeline.AccessToken = accessToken;
        timeline.ValidUntilUtc = DateTimeOffset.UtcNow.AddHours(1).ToString("o");
        timeline.SerializedTokenCache = new int[0];
    });

    [Fact]
    public void DayViewShowsTheMailboxEventsOfTheDayInItsTimeZone()
    {
        // Review at 17:00 UTC shows as 09:00 -08:00, with its location and categories in the name.
        // Late, 07:00 to 09:00 UTC, becomes 23:00 to 01:00 local and is cut at midnight. All-day
        // Holiday stays at +00:00.
        var (activities, error) = CalendarHost.DayView(Timeline(), "2026-12-18", "2026-12-19");

        Assert.Null(error);
        Assert.Equal(new[] { "Review (Room 2) [Blue, Red] 18 09:00 -08:00-18 10:00 -08:00", "Holiday 18 00:00 +00:00-19 00:00 +00:00",
            "Late 18 23:00 -08:00-19 00:00 -08:00" }, activities.Select(CalendarHost.Show));
        // The all-day activity is expected to be marked inactive.
        Assert.False(activities[1].IsActive);
    }

    [Fact]
    public void SearchYieldsTheEventsOfEachDay()
    {
        var activities = CalendarHost.Search(Timeline(), "2026-12-18", "2026-12-19");

        // Late covers two local days and appears once for each. Retro, on the second day, appears
        // here but not in the first day's view.
        Assert.Equal(new[] { "Late", "Retro", "Review (Room 2) [Blue, Red]", "Holiday", "Late" }, activities.Select(a => a.DisplayName));
    }

    [Fact]
    public void EventsAreClippedAtTheDayEdgesAndAllDayEventsShowOnlyOnTheirDay()
    {
        // On the second day, Late keeps only its part after midnight, 00:00 to 01:00. Holiday is
        // expected to be missing because an all-day event shows only on its own date.
        var activities = CalendarHost.DayView(Timeline(), "2026-12-19", "2026-12-20").Activities;

        Assert.Equal(new[] { "Late 19 00:00 -08:00-19 01:00 -08:00", "Retro 19 09:00 -08:00-19 10:00 -08:00" }, activities.Select(CalendarHost.Show));
    }

    [Fact]
    public void TimelineWithoutCredentialsFails()
    {
        // Assert.Throws needs the exact type Exception, not a subclass. The day view is expected
        // to pass the same message to its callback instead of throwing.
        var error = Assert.Throws<Exception>(() => CalendarHost.Search(Timeline(null), "2026-12-18", "2026-12-18"));

        Assert.Equal("No password in timeline nor modern auth present", error.Message);
        Assert.Equal(error.Message, CalendarHost.DayView(Timeline(null), "2026-12-18", "2026-12-19").Error.Message);
    }
}

public class CalendarWizardTests
{
    [Theory]
    [InlineData(GoogleCalendarPlugin.SourceTypeName, typeof(AddGoogleCalendarTimelineViewModel))]
    [InlineData(ExchangeCalendarLoaderPluginConstants.SourceTypeName, typeof(ClientPlugins.Timelines.ExchangeCalendar.Wizard.AddExchangeCalendarSourceTimelineViewModel))]
    [InlineData(ClientPlugins.Timelines.OutlookCalendar.OutlookCalendarPlugin.SourceTypeName, typeof(ClientPlugins.Timelines.OutlookCalendar.Wizard.AddOutlookCalendarSourceTimelineViewModel))]
    public void HostCreatesTheWizardRegisteredForTheSourceType(string sourceType, Type wizard)
    {
        // IsType checks the exact type that the factory registered for each source type creates.
        Assert.IsType(wizard, CalendarHost.Host.Timelines.AddTimelineViewModelFactories[sourceType]());
    }

    [Fact]
    public void GoogleWizardShowsTheConnectionStatusAfterTheSignIn()
    {
        var wizard = (AddGoogleCalendarTimelineViewModel)CalendarHost.Host.Timelines.AddTimelineViewModelFactories[GoogleCalendarPlugin.SourceTypeName]();
        // The wizard is given a fresh, empty editor state before the sign-in starts.
        wizard.State = new TimelineEditorWizardState();
        var statusShown = new ManualResetEventSlim();
        // The handler is attached before Execute so that a change raised at once is still caught.
        wizard.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(wizard.ConnectionStatusVisible)) statusShown.Set(); };

        wizard.AuthorizeCommand.Execute(null);

        Assert.True(statusShown.Wait(TimeSpan.FromSeconds(20)), "the connection status was not shown");
        // The sign-in is expected to end with an error set on the wizard, along with the status
        // shown.
        Assert.NotNull(wizard.Error);
    }
}
