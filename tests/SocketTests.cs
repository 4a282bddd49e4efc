/*
 * Tests the socket plugin, which receives JSON messages from browsers and extensions over a local
 * WebSocket and answers document and focus queries from them. Messages are sent through a real
 * ClientWebSocket to the plugin's server. The tests then poll the host until the message shows up,
 * matched by process id, by name or through a name map.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ActivityTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.WindowEventTracker;
using Plugins.Socket;
using Xunit;

/// <summary>
/// xUnit builds this fixture once for the whole test class, so the plugin and its server are loaded
/// a single time and shared by every test.
/// </summary>
public class SocketHostFixture
{
    public PluginHost Host { get; } = new();

    public SocketHostFixture() => Host.Load(typeof(SocketDocumentRetreiver).Assembly, Path.GetTempPath());
}

public class SocketTests : IClassFixture<SocketHostFixture>
{
    private readonly PluginHost host;

    public SocketTests(SocketHostFixture fixture) => host = fixture.Host;

    // The server drops a message that comes before its session is open, or after the socket is closing.
    private static void Send(params string[] messages)
    {
        using var socket = new ClientWebSocket();
        // The address and port are those the loaded plugin's server listens on.
        socket.ConnectAsync(new Uri("ws://127.0.0.1:1991/"), CancellationToken.None).Wait();
        Thread.Sleep(300);
        foreach (var message in messages)
            socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        Thread.Sleep(300);
        socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
    }

    private DocumentInfo Ask(string process, int id) =>
        host.GetDocument(new ApplicationInfo { ProcessName = process, ProcessId = id, WindowTitle = "x" });

    private ApplicationStatus? Status(string process, int id) =>
        host.GetApplicationStatus(new ActiveProcess { ProcessName = process, ProcessId = id });

    // Sends again when a busy machine made the server drop the messages.
    private DocumentInfo SendAndWaitFor(string process, int id, params string[] messages)
    {
        // It polls up to 60 times, 100 ms apart, and resends at tries 0, 20 and 40, so at most
        // three sends happen over about six seconds.
        for (var i = 0; i < 60 && Ask(process, id) == null; i++)
        {
            if (i % 20 == 0)
                Send(messages);
            Thread.Sleep(100);
        }
        // This can still be null if no send got through, and the test then fails on its
        // assertions.
        return Ask(process, id);
    }

    [Fact]
    public void BrowserMessageGivesTheTabDocumentAndStatus()
    {
        var document = SendAndWaitFor("chrome", 4242,
            "{\"ProcessName\":\"chrome\",\"ProcessId\":4242,\"Title\":\"Docs\",\"Url\":\"https://example.org/a/b?c=1\",\"IsPrivate\":false}");
        // For a URL the type is "url", the group is the host, the name is the full URL and the
        // title comes through unchanged.
        Assert.Equal(("url", "example.org", "https://example.org/a/b?c=1", "Docs"),
            (document.DocumentType, document.DocumentGroupName, document.DocumentName, document.Title));
        Assert.Equal(ApplicationStatus.InFocus, Status("chrome", 4242));
    }

    [Fact]
    public void MessagesAreFoundByIdBeforeNameAndThroughTheNameMap()
    {
        // This message has no ProcessId, and it is later found under "chromium-browser" and
        // "Kiwi", so those names map to chrome.
        SendAndWaitFor("chromium-browser", 99, "{\"ProcessName\":\"chrome\",\"Url\":\"https://chrome.org/\"}");
        SendAndWaitFor("opera", 31, "{\"ProcessName\":\"Opera\",\"ProcessId\":31,\"Url\":\"https://by-id.org/\"}");
        SendAndWaitFor("opera", 32, "{\"ProcessName\":\"Opera\",\"Url\":\"https://by-name.org/\",\"IsPrivate\":true}");

        // Process 31 gets the message carrying its id, even though a later Opera message matches
        // it by name.
        Assert.Equal("by-id.org", Ask("opera", 31).DocumentGroupName);
        Assert.Equal("by-name.org", Ask("opera", 32).DocumentGroupName);
        // The private message for process 32 gives OutOfFocus, where the non-private chrome
        // message above gave InFocus.
        Assert.Equal(ApplicationStatus.OutOfFocus, Status("opera", 32));
        Assert.Equal("chrome.org", Ask("chromium-browser", 99).DocumentGroupName);
        Assert.Equal("chrome.org", Ask("Kiwi", 98).DocumentGroupName);
        // A process with no message gives null for both the document and the status.
        Assert.Null(Ask("edge", 5));
        Assert.Null(Status("edge", 5));
    }

    [Theory]
    [InlineData("file", "/home/me/r.pdf", null, "r.pdf", "/home/me/r.pdf")]
    [InlineData("url", "example.org/x", null, "example.org", "http://example.org/x")]
    [InlineData("mail", "inbox", null, "inbox", "inbox")]
    [InlineData("mail", "inbox", "Mail", "Mail", "inbox")]
    public void DocumentTypes(string type, string document, string group, string expectedGroup, string expectedName)
    {
        // A fresh process name per case stops cached messages from earlier cases from answering.
        var process = "firefox" + Guid.NewGuid().ToString("N")[..6];
        var info = SendAndWaitFor(process, 77,
            $"{{\"ProcessName\":\"{process}\",\"DocumentType\":\"{type}\",\"Document\":\"{document}\",\"DocumentGroup\":{(group == null ? "null" : $"\"{group}\"")}}}");
        Assert.Equal((type, expectedGroup, expectedName), (info.DocumentType, info.DocumentGroupName, info.DocumentName));
    }

    [Fact]
    public void CachedMessagesExpireAfterAMinute()
    {
        Assert.NotNull(SendAndWaitFor("vivaldi", 61, "{\"ProcessName\":\"vivaldi\",\"ProcessId\":61,\"Url\":\"https://v.org/\"}"));

        // Waiting a second past the minute lets the cached message expire before the last query.
        Thread.Sleep(TimeSpan.FromSeconds(61));
        Assert.Null(Ask("vivaldi", 61));
    }
}
