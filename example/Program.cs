// The host's part: loads the plug-ins from a data folder, then runs one command a line from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.WindowEventTracker;
using Microsoft.Extensions.DependencyInjection;

var dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
Directory.CreateDirectory(dataDir);
var host = new PluginHost();
var settings = new GlobalAppSettings(dataDir);
host.HostServices.AddSingleton(settings);
foreach (var name in new[] { "Plugins.Acrobat", "Plugins.AutoCAD", "Plugins.BluebeamRevu", "Plugins.CustomTitle", "Plugins.Socket" })
    host.Load(Assembly.Load(name), dataDir);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = Split(line);
    if (words.Count == 0)
        continue;
    try
    {
        switch (words[0])
        {
            case "document":
                Document(words);
                break;
            case "set":
                var nameValue = words[1].Split('=', 2);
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
        var end = quoted ? line.IndexOf('"', i + 1) : line.IndexOfAny(new[] { ' ', '\t' }, i);
        if (end < 0)
            end = line.Length;
        words.Add(quoted ? line.Substring(i + 1, end - i - 1) : line.Substring(i, end - i));
        i = end + 1;
    }
    return words;
}
