/*
 * Reads calendar events and mailbox settings from Microsoft Graph for one Exchange calendar
 * timeline. Each request first passes through RenewExpiredToken. That method loads the timeline's
 * stored credentials into the shared Office365Credentials, refreshes them if they have expired,
 * and writes the new token data back onto the timeline; only then is the bearer token attached.
 * GetCalendarEvents hands this service and a decrypt function to ExchangeCalendarImporter, which
 * turns the items into activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Newtonsoft.Json;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>Reads a mailbox's calendar from Microsoft Graph with the access token that a timeline keeps.</summary>
public class Office365CalendarService
{
    // The API's address; GRAPH_API_URL points it elsewhere.
    private static readonly string BaseAddress =
        Environment.GetEnvironmentVariable("GRAPH_API_URL") ?? "https://graph.microsoft.com/v1.0/";
    /// <summary>
    /// One HttpClient is shared by every instance. The token is set on each request message rather
    /// than on the client, so concurrent calls for different timelines never share an Authorization
    /// header.
    /// </summary>
    private static readonly HttpClient Http = new();

    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly IPE _ipe;
    /// <summary>
    /// Allows one renewal at a time on this instance. _credentials is shared state that each
    /// renewal overwrites with one timeline's values, so overlapping calls could otherwise test or
    /// save another timeline's token.
    /// </summary>
    private readonly SemaphoreSlim _renewing = new(1, 1);

    public Office365CalendarService(Office365Authentication authentication, Office365Credentials credentials, IPE ipe)
    {
        _authentication = authentication;
        _credentials = credentials;
        _ipe = ipe;
    }

    public IEnumerable<Activity> GetCalendarEvents(ExchangeCalendarSourceData sourceData, Office365Credentials credentials, TimeSpan dayStartShift)
    {
        return ExchangeCalendarImporter.GetEvents(sourceData.Timeline, sourceData.GetNewGroup, sourceData.GetNewActivity,
            sourceData.StartDate, sourceData.EndDate, this, _ipe.Decrypt, dayStartShift);
    }

    public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline)
    {
        // The range goes out as yyyy-MM-ddTHH:mm:ss with no offset, and $top asks for up to 1000
        // events. Only the value array of this one response is returned.
        var json = await GetAsync(timeline, $"me/calendarView?startDateTime={from:yyyy-MM-ddTHH:mm:ss}&endDateTime={to:yyyy-MM-ddTHH:mm:ss}&$top=1000");
        return JsonConvert.DeserializeObject<CalendarView>(json).value;
    }

    public async Task<Office365TimeZoneSetting> GetTimezoneSetting(ExchangeCalendarTimeline timeline)
    {
        return JsonConvert.DeserializeObject<Office365TimeZoneSetting>(await GetAsync(timeline, "me/mailboxSettings"));
    }

    private async Task<string> GetAsync(ExchangeCalendarTimeline timeline, string path)
    {
        await RenewExpiredToken(timeline);
        using var request = new HttpRequestMessage(HttpMethod.Get, BaseAddress + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", timeline.AccessToken);
        using var response = await Http.SendAsync(request);
        // A non-success status throws HttpRequestException here, so callers get an exception
        // instead of an error body to deserialize.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>Renews a token past its time with the credentials the timeline keeps, and keeps the new ones there.</summary>
    private async Task RenewExpiredToken(ExchangeCalendarTimeline timeline)
    {
        await _renewing.WaitAsync();
        try
        {
            _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
            // The expiry check runs after this timeline's values are loaded, so it tests this
            // timeline's token and not the last one loaded.
            if (_credentials.ValidUntilUtc > DateTimeOffset.UtcNow)
                return;

            await _authentication.RefreshTokenSilentlyAsync(false);
            timeline.AccessToken = _credentials.AccessToken;
            timeline.ValidUntilUtc = _credentials.ValidUntilUtc.ToString("o");
            // The expiry is stored as a round-trip "o" string, and the token cache bytes are
            // widened to ints. A null cache stays null.
            timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
        }
        finally
        {
            // Releasing in finally means a refresh that throws does not leave later requests
            // waiting forever.
            _renewing.Release();
        }
    }

    private class CalendarView
    {
        public Office365CalendarItem[] value { get; set; }
    }
}
