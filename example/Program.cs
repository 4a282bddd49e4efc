// The host's part: loads the plug-ins from a data folder, then runs one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.WindowEventTracker;
using Microsoft.Extensions.DependencyInjection;

// The data folder is the first argument, or else "data" under the current directory, made absolute
// so that plugins get a full path.
var dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
Directory.CreateDirectory(dataDir);
var host = new PluginHost();
var settings = new GlobalAppSettings(dataDir);
host.HostServices.AddSingleton(settings);
// Each plugin assembly is loaded by name and handed the data folder; a name that cannot be
// resolved throws before any command runs.
foreach (var name in new[] { "Plugins.Acrobat", "Plugins.AutoCAD", "Plugins.BluebeamRevu", "Plugins.CustomTitle", "Plugins.Socket",
             "Finkit.ManicTime.ClientPlugins.ExchangeCalendarLoaderPlugin", "ClientPlugins.Timelines.GoogleCalendar",
             "ClientPlugins.Timelines.OutlookCalendar" })
    host.Load(Assembly.Load(name), dataDir);

string line;
// The loop ends when standard input reaches its end and ReadLine returns null.
while ((line = Console.ReadLine()) != null)
{
    var words = Split(line);
    if (words.Count == 0)
        continue;
    // Any exception from a command, including a missing word, is printed as an error, and the loop
    // goes on to the next line.
    try
    {
        switch (words[0])
        {
            case "types":
                foreach (var sourceType in host.Timelines.SourceTypes.Values)
                    Console.WriteLine($"type: {sourceType.Name} {sourceType.GetDisplayName()}");
                break;
            case "dayview":
                DayView(words);
                break;
            case "search":
                Search(words);
                break;
            case "document":
                Document(words);
                break;
            case "set":
                // Splitting into at most two parts keeps any further '=' in the value, so "a=b=c"
                // sets a to "b=c". A word with no '=' makes nameValue[1] throw.
                var nameValue = words[1].Split('=', 2);
                // "true" or "false" in any case is stored as a bool; anything else is stored as
                // the raw string.
                settings.Set(nameValue[0], bool.TryParse(nameValue[1], out var flag) ? flag : nameValue[1]);
                Console.WriteLine($"set {nameValue[0]}");
                break;
            default:
                Console.WriteLine($"unknown command: {words[0]}");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error: {ex.Message}");
    }
}

void Document(List<string> words)
{
    // The words are the process name, process id and window title, plus an optional major version
    // of the product.
    var application = new ApplicationInfo
    {
        ProcessName = words[1],
        ProcessId = int.Parse(words[2]),
        WindowTitle = words[3],
        ProductMajorPart = words.Count > 4 ? int.Parse(words[4]) : null
    };
    var document = host.GetDocument(application);
    Console.WriteLine(document == null
        ? "no document"
        : $"document: type={document.DocumentType} group={document.DocumentGroupName} name={document.DocumentName} title={document.Title}");
    var status = host.GetApplicationStatus(new ActiveProcess { ProcessName = application.ProcessName, ProcessId = application.ProcessId.Value });
    Console.WriteLine($"status: {status?.ToString() ?? "none"}");
}

// words[1] serves as both the source type and the timeline type. Words from index 4 on are
// name=value pairs.
Timeline CreateTimeline(List<string> words)
{
    var timeline = host.Timelines.Create(words[1], words[1]);
    foreach (var assignment in words.Skip(4).Select(w => w.Split('=', 2)))
    {
        var property = timeline.GetType().GetProperty(assignment[0]);
        if (property == null)
        {
            // A name with no matching property goes into the timeline's Properties dictionary as a
            // string.
            timeline.Properties[assignment[0]] = assignment[1];
            continue;
        }
        object value;
        try
        {
            // A known property gets its value parsed as JSON into the property's type, so
            // Color=255 becomes an int. Text that is not valid JSON, such as an unquoted abc, is
            // kept as the raw string.
            value = JsonSerializer.Deserialize(assignment[1], property.PropertyType);
        }
        catch (JsonException)
        {
            value = assignment[1];
        }
        property.SetValue(timeline, value);
    }
    return timeline;
}

void DayView(List<string> words)
{
    if (!host.Timelines.DayViewLoaders.TryGetValue(words[1], out var loader))
    {
        Console.WriteLine($"no such type: {words[1]}");
        return;
    }
    var timeline = CreateTimeline(words);
    using var done = new ManualResetEventSlim();
    // One timeline is loaded, with null as its state. The callback signals done, so this thread
    // waits for the load to finish.
    loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, DateTime.Parse(words[2], CultureInfo.InvariantCulture),
        DateTime.Parse(words[3], CultureInfo.InvariantCulture), (results, error) =>
        {
            if (error != null)
                Console.WriteLine($"error: {error.Message}");
            // A timeline whose result is null is skipped, so an error may print with no
            // activities.
            foreach (var result in results.Values.Where(r => r != null))
                Print(result.Activities);
            done.Set();
        });
    // After 20 seconds without a callback, the command gives up and reports the timeout.
    if (!done.Wait(TimeSpan.FromSeconds(20)))
        Console.WriteLine("error: the loader reported nothing (see the log)");
}

void Search(List<string> words)
{
    if (!host.Timelines.ActivityFetchers.TryGetValue(words[1], out var fetcher))
    {
        Console.WriteLine($"no such type: {words[1]}");
        return;
    }
    // Days are whole numbers: days since 0001-01-01.
    int Day(string date) => (int)(DateTime.Parse(date, CultureInfo.InvariantCulture).Ticks / TimeSpan.TicksPerDay);
    Print(fetcher.Enumerate(CreateTimeline(words), Day(words[2]), Day(words[3]), null, false));
}

static void Print(IEnumerable<Activity> activities)
{
    foreach (var a in activities)
        Console.WriteLine($"activity: {a.StartTime:yyyy-MM-dd HH:mm zzz} - {a.EndTime:yyyy-MM-dd HH:mm zzz} group={a.Group?.DisplayName} " +
                          $"color=#{a.Group?.Color:X6} active={a.IsActive} name={a.DisplayName}");
}

// Words split at blanks; a word that starts with a double quote runs to the next one.
static List<string> Split(string line)
{
    var words = new List<string>();
    for (var i = 0; i < line.Length;)
    {
        if (char.IsWhiteSpace(line[i]))
        {
            i++;
            continue;
        }
        var quoted = line[i] == '"';
        // An unquoted word ends at a space or tab, and a quoted word ends at the next double
        // quote. A quote that is never closed runs to the end of the line.
        var end = quoted ? line.IndexOf('"', i + 1) : line.IndexOfAny(new[] { ' ', '\t' }, i);
        if (end < 0)
            end = line.Length;
        // The quotes are dropped, so "My type" yields the single word My type.
        words.Add(quoted ? line.Substring(i + 1, end - i - 1) : line.Substring(i, end - i));
        // Moving past the closing quote or separator means "a"b yields two words, a and b, because
        // the b starts right after the quote.
        i = end + 1;
    }
    return words;
}
