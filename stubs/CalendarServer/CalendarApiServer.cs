// Local replacement of the Google Calendar API and Microsoft Graph calendar calls that the plug-ins make,
// answered from a JSON data file (see the README): only what overlaps the asked range, 401 without a bearer token.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace CalendarServer
{
    public sealed class CalendarApiServer : IDisposable
    {
        // Google's calendar colour palette, by colour id.
        private static readonly string[] Palette =
        {
            "#ac725e", "#d06b64", "#f83a22", "#fa573c", "#ff7537", "#ffad46", "#42d692", "#16a765", "#7bd148", "#b3dc6c", "#fbe983", "#fad165",
            "#92e1c0", "#9fe1e7", "#9fc6e7", "#4986e7", "#9a9cff", "#b99aff", "#c2c2c2", "#cabdbf", "#cca6ac", "#f691b2", "#cd74e6", "#a47ae2"
        };

        private readonly HttpListener listener = new();
        private readonly JsonNode data;

        public CalendarApiServer(string dataFile, int port)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile));
            Address = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Address);
            listener.Start();
            Task.Run(Serve);
        }

        public string Address { get; }

        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            JsonNode answer;
            var status = 200;
            // Any header that starts with "Bearer " is let through, whatever token follows; Google
            // Calendar and Microsoft Graph answer 401 to a token they cannot validate.
            if (request.Headers["Authorization"]?.StartsWith("Bearer ") != true)
            {
                status = 401;
                answer = new JsonObject { ["error"] = "unauthorized" };
            }
            else
            {
                // All matches come back in one response, with no nextPageToken or @odata.nextLink,
                // and paging or ordering parameters are ignored; both real services return results
                // a page at a time.
                answer = Route(request.Url.AbsolutePath.TrimEnd('/').Split('/').Select(Uri.UnescapeDataString).ToArray(), request.QueryString);
                if (answer == null)
                {
                    status = 404;
                    answer = new JsonObject { ["error"] = "not found" };
                }
            }
            var body = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        private JsonNode Route(string[] path, System.Collections.Specialized.NameValueCollection query)
        {
            var end = string.Join("/", path.TakeLast(3));
            var calendars = data["google"]?["calendars"]?.AsArray() ?? new JsonArray();
            if (end.EndsWith("/colors") || end == "colors")
                return new JsonObject
                {
                    ["kind"] = "calendar#colors",
                    ["calendar"] = new JsonObject(Palette.Select((color, i) =>
                        KeyValuePair((i + 1).ToString(), new JsonObject { ["background"] = color, ["foreground"] = "#1d1d1d" })))
                };
            if (end.EndsWith("users/me/calendarList"))
                return new JsonObject
                {
                    ["kind"] = "calendar#calendarList",
                    ["items"] = new JsonArray(calendars.Select(c => (JsonNode)new JsonObject
                    {
                        ["id"] = c["id"]?.DeepClone(),
                        ["summary"] = c["summary"]?.DeepClone(),
                        ["description"] = c["description"]?.DeepClone(),
                        ["timeZone"] = c["timeZone"]?.DeepClone(),
                        ["colorId"] = c["colorId"]?.DeepClone(),
                        ["backgroundColor"] = Palette[int.Parse((string)c["colorId"] ?? "1") - 1]
                    }).ToArray())
                };
            if (path.Length >= 3 && path[^1] == "events" && path[^3] == "calendars")
            {
                var calendar = calendars.FirstOrDefault(c => (string)c["id"] == path[^2]);
                if (calendar == null)
                    return null;
                var zone = (string)calendar["timeZone"];
                return new JsonObject
                {
                    ["kind"] = "calendar#events",
                    ["timeZone"] = zone,
                    ["items"] = Overlapping(calendar["events"], query["timeMin"], query["timeMax"], zone, true)
                };
            }
            var graph = data["graph"];
            if (end.EndsWith("me/calendarView"))
                return new JsonObject { ["value"] = Overlapping(graph?["events"], query["startDateTime"], query["endDateTime"], "UTC", false) };
            if (end.EndsWith("me/mailboxSettings"))
                return new JsonObject { ["timeZone"] = graph?["timeZone"]?.DeepClone() };
            return null;
        }

        private static System.Collections.Generic.KeyValuePair<string, JsonNode> KeyValuePair(string key, JsonNode value) => new(key, value);

        // The events that end after the range's start and start before its end; a range without an offset is in local
        // time for Google (as its client sends it) and in UTC for Graph.
        private static JsonArray Overlapping(JsonNode events, string from, string to, string zone, bool localRange)
        {
            var style = localRange ? DateTimeStyles.AssumeLocal : DateTimeStyles.AssumeUniversal;
            var start = from == null ? DateTimeOffset.MinValue : DateTimeOffset.Parse(from, CultureInfo.InvariantCulture, style);
            var end = to == null ? DateTimeOffset.MaxValue : DateTimeOffset.Parse(to, CultureInfo.InvariantCulture, style);
            // Events are returned as stored, so a recurring event is not expanded into its
            // occurrences here; Graph's calendarView always expands them, and Google does when
            // asked with singleEvents=true.
            return new JsonArray((events?.AsArray() ?? new JsonArray())
                .Where(e => Time(e["start"], zone) < end && Time(e["end"], zone) > start)
                .Select(e => e.DeepClone())
                .ToArray());
        }

        private static DateTimeOffset Time(JsonNode time, string calendarZone)
        {
            var text = (string)time["dateTime"] ?? (string)time["date"];
            var zoneId = (string)time["timeZone"] ?? calendarZone;
            var parsed = DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            if (text.EndsWith("Z") || text.LastIndexOfAny(new[] { '+', '-' }) > text.IndexOf('T') && text.Contains('T') || zoneId == null)
                return parsed;
            var zone = TimeZoneInfo.FindSystemTimeZoneById(zoneId);
            return new DateTimeOffset(parsed.DateTime, zone.GetUtcOffset(parsed.DateTime));
        }
    }
}
