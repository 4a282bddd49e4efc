/*
 * Checks the custom-title plug-in, which maps a window title to a document through tab-separated
 * rules and, when a global setting is on, through the full paths found in jump lists. Every test
 * gets its own temporary root, whose content folder holds the rules file. Start loads the plug-in
 * into a fresh PluginHost with settings on the data folder, and Ask can be called only after
 * Start. Jump lists are written as compound files into the user's automatic-destinations folder.
 * After disposing the plug-ins and deleting the root, Dispose deletes the jump lists named with
 * the test's random name and those with the two watched names.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using OpenMcdf;
using Plugins.CustomTitle;
using Xunit;

public class CustomTitleTests : IDisposable
{
    private static readonly string JumpListDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Recent\AutomaticDestinations");
    /// <summary>
    /// Only jump lists under these names are expected to be read; a list under the test's random
    /// name is not consulted.
    /// </summary>
    private static readonly string[] WatchedJumpLists = { "9b9cdc69115d643b", "5f7b5f1e01b83767" };
    private readonly string root = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Eight hex characters that make the file names and titles unique to each test instance.
    /// </summary>
    private readonly string name = Guid.NewGuid().ToString("N")[..8];
    private GlobalAppSettings settings;
    private PluginHost host;

    private string DataDir => Path.Combine(root, "data");
    private string ContentDir => Path.Combine(root, "content");
    private string RulesFile => Path.Combine(ContentDir, "CustomTitleFileRules.txt");

    public void Dispose()
    {
        // host is null if a test failed before Start; new() then gives an empty list, so nothing
        // is disposed.
        foreach (var plugin in host?.Plugins ?? new())
            (plugin as IDisposable)?.Dispose();
        Directory.Delete(root, true);
        // Files whose names start with the random name are deleted; the existence check keeps
        // GetFiles from throwing when the folder is absent.
        foreach (var file in Directory.Exists(JumpListDir) ? Directory.GetFiles(JumpListDir, name + "*") : Array.Empty<string>())
            File.Delete(file);
        foreach (var hexName in Directory.Exists(JumpListDir) ? WatchedJumpLists : Array.Empty<string>())
            File.Delete(Path.Combine(JumpListDir, hexName + ".automaticDestinations-ms"));
    }

    private void Start()
    {
        // Each call builds a new host and new settings, so a repeated Start, as in the last test,
        // also runs the plug-in's start-up again.
        host = new PluginHost();
        settings = new GlobalAppSettings(DataDir);
        host.HostServices.AddSingleton(settings);
        host.Load(typeof(CustomTitleRetreiver).Assembly, ContentDir);
    }

    private void StartWithRules(params string[] rules)
    {
        Start();
        // Appended after Start, so the rules follow whatever Start left in the file. Each rule
        // ends with a newline.
        File.AppendAllText(RulesFile, string.Join(Environment.NewLine, rules) + Environment.NewLine);
    }

    private DocumentInfo Ask(string title, string process = "notepad") =>
        host.GetDocument(new ApplicationInfo { ProcessName = process, ProcessId = 10, WindowTitle = title });

    private void WriteJumpList(string hexName, params string[] paths)
    {
        Directory.CreateDirectory(JumpListDir);
        // Laid out as the JumpList reader expects for a version below 3: two Int32 header values
        // and 24 header bytes, then for each path 96 skipped bytes, a FILETIME, the pin status and
        // a UTF-16 path.
        using var root = RootStorage.Create(Path.Combine(JumpListDir, hexName + ".automaticDestinations-ms"));
        using var writer = new BinaryWriter(root.CreateStream("DestList"), Encoding.Unicode);
        writer.Write(1);
        writer.Write(paths.Length);
        writer.Write(new byte[24]);
        foreach (var path in paths)
        {
            writer.Write(new byte[96]);
            writer.Write(DateTime.Now.ToFileTime());
            writer.Write(0);
            // The length counts characters, not bytes, matching ReadChars on a reader that uses
            // Unicode encoding.
            writer.Write((ushort)path.Length);
            writer.Write(path.ToCharArray());
        }
    }

    [Fact]
    public void TitleRuleGivesTheDocumentOfEachTitle()
    {
        StartWithRules("notepad\t^(.*) - Notepad$");

        var document = Ask("todo.txt - Notepad");
        Assert.Equal(("Title", "todo.txt", "todo.txt"), (document.DocumentType, document.DocumentGroupName, document.DocumentName));
        Assert.Equal("plan.txt", Ask("plan.txt - Notepad").DocumentName);
        // The title does not match the pattern, so no document is returned.
        Assert.Null(Ask("plan.txt - Word"));
    }

    [Fact]
    public void JumpListGivesTheFullPathWhenTheSettingIsOn()
    {
        StartWithRules("notepad\t^(.*) - Notepad$");
        WriteJumpList(name, $@"D:\unwatched\{name}.txt");
        WriteJumpList(WatchedJumpLists[1], $@"C:\Users\me\{name}.txt", $@"C:\Users\me\other{name}.txt");

        // With the setting off, the captured name is given even though a watched jump list holds
        // its full path.
        Assert.Equal($"{name}.txt", Ask($"{name}.txt - Notepad").DocumentName);
        Ask("plan.txt - Notepad");
        // The setting is changed on the same instance the host holds, while the plug-in is
        // running.
        settings.Set(nameof(GlobalSettingsUi.JumpListRecentFilesEnabled), true);
        // The path comes from the watched list, not from the list under the random name.
        Assert.Equal($@"C:\Users\me\{name}.txt", Ask($"{name}.txt - Notepad").DocumentName);
    }

    /// <summary>
    /// Rules can carry more tab-separated fields: a second pattern and a $-reference replacement.
    /// Three lines are expected to give no document: a pattern without a group, a line starting
    /// with '#', and a line that uses a space instead of a tab.
    /// </summary>
    [Theory]
    [InlineData("notepad\t^(.*) - Notepad$\t^(.*) - Notepad$\t\t\t\tdocs/$1", "a.txt - Notepad", "a.txt", "docs/a.txt")]
    [InlineData("notepad\t^(.*) - (Notepad)$\t\t\t\t\t\t[$2] $1", "a.txt - Notepad", "[Notepad] a.txt", "[Notepad] a.txt")]
    [InlineData("notepad\t^()(.*) - Notepad$\t - (Notepad)$", "a.txt - Notepad", "a.txt", "Notepad")]
    [InlineData("notepad\tNotepad$", "a.txt - Notepad", null, null)]
    [InlineData("# notepad\t^(.*) - Notepad$", "a.txt - Notepad", null, null)]
    [InlineData("notepad ^(.*) - Notepad$", "a.txt - Notepad", null, null)]
    public void RulesWithAndWithoutGroupsAndReplacements(string rule, string title, string group, string name)
    {
        StartWithRules(rule);

        var document = Ask(title);
        // The document is null for the last three rows, hence the null-conditional reads.
        Assert.Equal((group, name), (document?.DocumentGroupName, document?.DocumentName));
    }

    [Fact]
    public void ChangedRulesFileIsReadAnew()
    {
        StartWithRules("notepad\t^(.*) - Notepad$");
        Assert.Equal("a.txt", Ask("a.txt - Notepad").DocumentName);

        File.WriteAllText(RulesFile, "notepad\t^(.*)\\.txt - Notepad$" + Environment.NewLine);
        var i = 0;
        // Each try uses a new title, b0, b1 and so on, and waits 100 ms. Once i reaches 50, the
        // i++ < 50 test ends the loop with i at 51, and the assertion below fails.
        while (Ask($"b{i}.txt - Notepad").DocumentName != $"b{i}" && i++ < 50)
            Thread.Sleep(100);
        Assert.Equal($"b{i}", Ask($"b{i}.txt - Notepad").DocumentName);
    }

    [Fact]
    public void FailedJumpListLookupsStopAfterTheRetryLimit()
    {
        StartWithRules("notepad\t^(.*) - Notepad$");
        settings.Set(nameof(GlobalSettingsUi.JumpListRecentFilesEnabled), true);
        WriteJumpList(WatchedJumpLists[0], @"C:\elsewhere.txt");

        // The watched list holds an unrelated path, so four lookups give only the name. After
        // that, a list that does hold the path is expected to be ignored: the retry limit has been
        // passed.
        for (var i = 0; i < 4; i++)
            Assert.Equal($"{name}.txt", Ask($"{name}.txt - Notepad").DocumentName);
        WriteJumpList(WatchedJumpLists[1], $@"C:\Users\me\{name}.txt");
        Assert.Equal($"{name}.txt", Ask($"{name}.txt - Notepad").DocumentName);
    }

    [Fact]
    public void StartMakesTheRulesFileAndMovesOrDropsTheOldOne()
    {
        // The first Start writes a template rules file whose text starts with '#'.
        Start();
        var template = File.ReadAllText(RulesFile);
        Assert.StartsWith("#", template);

        Directory.CreateDirectory(DataDir);
        File.WriteAllText(Path.Combine(DataDir, "CustomTitle.txt"), template);
        // An old CustomTitle.txt that equals the template is expected to be deleted.
        Start();
        Assert.False(File.Exists(Path.Combine(DataDir, "CustomTitle.txt")));

        File.WriteAllText(Path.Combine(DataDir, "CustomTitle.txt"), "notepad\t(.*)");
        // An old file with its own rules is expected to replace the rules file exactly and then be
        // removed from the data folder.
        Start();
        Assert.False(File.Exists(Path.Combine(DataDir, "CustomTitle.txt")));
        Assert.Equal("notepad\t(.*)", File.ReadAllText(RulesFile));
    }
}
