/*
 * Reads a user's Google calendars and events through the Calendar API with read-only OAuth access.
 * Each public operation first gets a credential for a timeline key through GetCredentialsAsync,
 * builds a CalendarService from it, and then queries the API. GetCalendarEvents loads the color
 * palette once into CalendarColors, filters the calendar list by the requested ids, fetches each
 * calendar's events in the time window and packs them into CalendarGroup objects. GetCalendarList
 * serves the setup wizard with every calendar turned into an unchecked list item.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using EventList = Google.Apis.Calendar.v3.Data.Events;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly FileDataStore _credentialDataStore;
        private readonly string _clientSecret;
        private readonly string _clientId;
        /// <summary>
        /// Color palette keyed by calendar color id. It stays null until GetColors runs or a caller
        /// sets it, and GetCalendarEvents uses that null to decide whether to fetch it.
        /// </summary>
        private IDictionary<string, ColorDefinition> _calendarColors;

        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get => _calendarColors;
            set => _calendarColors = value;
        }

        // The API's address; GOOGLE_CALENDAR_API_URL points it elsewhere (null: Google's own).
        private static readonly string BaseUri = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_API_URL");

        public GoogleCalendarService(string keyPath)
        {
            _clientSecret = @"YOUR_CLIENT_SECRET";
            _clientId = @"YOUR_CLIENT_ID";
            // Passing true makes keyPath the store's full folder path. OAuth tokens saved there
            // let later authorizations for the same key skip the browser prompt.
            _credentialDataStore = new FileDataStore(keyPath, true);
        }

        public async Task GetColors(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            
            // Create Google Calender API service.
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential, 
                ApplicationName = "GoogleCalendarManicTimeTimeline",
                BaseUri = BaseUri
            });
            // Only the calendar part of the palette is kept; the event colors are discarded.
            CalendarColors = (await service.Colors.Get().ExecuteAsync()).Calendar;
        }
        
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var clientSecrets = new ClientSecrets { ClientId = _clientId , ClientSecret = _clientSecret};

                string[] scopes = new[] { CalendarService.Scope.CalendarReadonly };

                // timelineKey is the user key in the token store, so each timeline keeps its own
                // authorization.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, scopes,
                            timelineKey,
                            cancellationToken,
                            _credentialDataStore).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from authorization is taken to mean the client id or secret
                // is unusable. It is rethrown as a plain Exception with setup guidance, and the
                // original exception is not attached.
                throw new Exception(@"ClientSecrets have not been set. Please read Google Calendar Readme.txt file for further instructions.");
            }
        }

        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, 
            DateTime to, string[] calendarIds)
        {
            // Colors are fetched on first use and then reused for the life of this instance.
            if (CalendarColors == null)
                await GetColors(timelineKey);

            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = "GoogleCalendarManicTimeTimeline",
                BaseUri = BaseUri
            });

            var calendars = await service.CalendarList.List()
                .ExecuteAsync();
            
            // A null calendarIds makes the comparison null != false, which is true, so every
            // calendar passes. With ids ["a"], only the calendar whose Id is "a" stays.
            var calendarList = calendars.Items
                .Where(x => calendarIds?.Contains(x.Id) != false)
                .ToList();

            var calendarGroups = new List<CalendarGroup>();
            foreach (var calendar in calendarList)
            {
                // Events are fetched one calendar at a time, and each request is awaited before
                // the next one starts.
                var events = await GetCalendarEvents(
                    service, 
                    calendar.Id,
                    from,
                    to);

                // The group's color comes from the palette entry for the calendar's ColorId. Each
                // event is converted using the calendar's own time zone.
                var groupedEvents = new CalendarGroup()
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToRgb(CalendarColors[calendar.ColorId].Background),
                    CalendarEvents = events.Items
                        .Select(x => CalendarEvent.FromGoogleEvent(x, calendar.TimeZone))
                        .ToArray(),
                };

                calendarGroups.Add(groupedEvents);
            }
            
            return calendarGroups.ToArray();
        }
        
        public async Task<EventList> GetCalendarEvents(CalendarService service,
            string calendarId, DateTime from, DateTime to)
        {
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            // SingleEvents expands recurring events into their individual occurrences, so each
            // repetition inside from..to arrives as its own item.
            request.SingleEvents = true;
            return await request.ExecuteAsync();
        }
        
        public async Task<Wizard.GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = "GoogleCalendarManicTimeTimeline",
                BaseUri = BaseUri
            });

            var calendars = await service.CalendarList.List()
                .ExecuteAsync();
            
            return calendars.Items.Select(ConvertItem).ToArray();
        }
        
        Wizard.GoogleCalendarListItem ConvertItem(CalendarListEntry x)
        {
            // Unlike event groups, the list item takes the entry's own BackgroundColor string
            // rather than the palette, and it starts unchecked.
            return new Wizard.GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = x.Summary,
                Id = x.Id,
                Description = x.Description,
                BackgroundColor = new System.Windows.Media.SolidColorBrush(
                    Convert(ColorHelper.ToArgb(x.BackgroundColor)))
            };
        }
        
        private System.Windows.Media.Color Convert(int value)
        {
            // System.Drawing.Color unpacks the ARGB integer into bytes, which are copied into a
            // WPF color. For example, 0xFF336699 gives A 255, R 51, G 102, B 153.
            var drawingColor = System.Drawing.Color.FromArgb(value);
            return System.Windows.Media.Color.FromArgb(
                drawingColor.A, 
                drawingColor.R, 
                drawingColor.G,
                drawingColor.B);
        }
    }
}
