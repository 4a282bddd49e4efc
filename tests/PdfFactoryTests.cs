/*
 * Tests the Bluebeam Revu plugin's pdfFactory lookup, which turns a pdfFactory window title into
 * the matching entry of a binary history file. Each test instance writes its own history file,
 * loads the plugin into a PluginHost and asks for a document. Dispose then deletes the history
 * folder.
 */
using System;
using System.IO;
using System.Threading;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.BluebeamRevu;
using Xunit;

public class PdfFactoryTests : IDisposable
{
    /// <summary>
    /// Each instance takes the next number from a shared counter, so tests that run in parallel
    /// never share a history folder.
    /// </summary>
    private static int nextVersion = 9600;
    private readonly int version = Interlocked.Increment(ref nextVersion);
    private readonly PluginHost host = new();

    public PdfFactoryTests()
    {
        host.Load(typeof(BluebeamRevuRetriever).Assembly, Path.GetTempPath());
    }

    /// <summary>
    /// The folder name includes this instance's version, the same number that Ask sends as
    /// ProductMajorPart.
    /// </summary>
    private string HistoryFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        $"pdfMachine{version}", "timekeeper.tk");

    public void Dispose()
    {
        // Only a test that wrote history leaves a folder behind. The whole folder is removed, not
        // just the file.
        if (File.Exists(HistoryFile))
            Directory.Delete(Path.GetDirectoryName(HistoryFile)!, true);
    }

    private void WriteHistory(params (string Directory, string Name, DateTime Date)[] records)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile)!);
        using var writer = new BinaryWriter(File.Create(HistoryFile));
        // Header: a uint, a long, then the record count as a uint.
        writer.Write(1u);
        writer.Write(0L);
        writer.Write((uint)records.Length);
        foreach (var record in records)
        {
            // Each record holds a long, a bool, the directory and file name as length-prefixed
            // BinaryWriter strings, the date as ticks, an int, and two more strings.
            writer.Write(0L);
            writer.Write(true);
            writer.Write(record.Directory);
            writer.Write(record.Name);
            writer.Write(record.Date.Ticks);
            writer.Write(1);
            writer.Write("creator");
            writer.Write(" author ");
        }
    }

    /// <summary>
    /// Every query uses process id 4242. The default process name is the one that the matching
    /// cases below expect.
    /// </summary>
    private DocumentInfo Ask(string title, string process = "Pdffactory600") =>
        host.GetDocument(new ApplicationInfo { ProcessName = process, ProcessId = 4242, WindowTitle = title, ProductMajorPart = version });

    [Fact]
    public void TitleGivesTheNewestHistoryRecordOfItsName()
    {
        // Two records share the name "Plan A.pdf". The test expects the one dated later, under
        // /new, to win, and ignores the Plan B record.
        WriteHistory(("/old", "Plan A.pdf", new DateTime(2026, 1, 1)), ("/new", "Plan A.pdf", new DateTime(2026, 6, 1)),
            ("/other", "Plan B.pdf", new DateTime(2026, 2, 1)));

        var document = Ask("Plan A - pdfFactory Pro");

        Assert.Equal("Pdf", document.DocumentType);
        Assert.Equal("Plan A.pdf", document.DocumentGroupName);
        Assert.Equal(Path.Combine("/new", "Plan A.pdf"), document.DocumentName);
    }

    [Theory]
    [InlineData("Plan B* - pdfFactory Pro", "Pdffactory600", "Plan B.pdf")]
    [InlineData("Help - Plan B PDFfactory", "PdffactoryPro800", "Plan B.pdf")]
    [InlineData("Plan B - Notepad", "Pdffactory600", null)]
    [InlineData("Plan C - pdfFactory Pro", "Pdffactory600", null)]
    [InlineData("Plan B - pdfFactory Pro", "notepad", null)]
    public void TitlesThatMatchAndThatDoNot(string title, string process, string expectedGroup)
    {
        WriteHistory(("/other", "Plan B.pdf", new DateTime(2026, 2, 1)));

        Assert.Equal(expectedGroup, Ask(title, process)?.DocumentGroupName);
    }

    [Fact]
    public void MissingOrUnreadableHistoryGivesNoDocument()
    {
        // No history file exists yet, so the lookup gives null instead of throwing.
        Assert.Null(Ask("Plan A - pdfFactory Pro"));

        Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile)!);
        // Three bytes are too short for the header, so reading fails and again gives null.
        File.WriteAllBytes(HistoryFile, new byte[] { 1, 2, 3 });
        Assert.Null(Ask("Plan A - pdfFactory Pro"));
    }
}
