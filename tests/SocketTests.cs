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

    private DocumentInfo WaitFor(string process, int id)
    {
        for (var i = 0; i < 50 && Ask(process, id) == null; i++)
            Thread.Sleep(100);
        return Ask(process, id);
    }

    [Fact]
    public void BrowserMessageGivesTheTabDocumentAndStatus()
    {
        Send("{\"ProcessName\":\"chrome\",\"ProcessId\":4242,\"Title\":\"Docs\",\"Url\":\"https://example.org/a/b?c=1\",\"IsPrivate\":false}");

        var document = WaitFor("chrome", 4242);
        Assert.Equal(("url", "example.org", "https://example.org/a/b?c=1", "Docs"),
            (document.DocumentType, document.DocumentGroupName, document.DocumentName, document.Title));
        Assert.Equal(ApplicationStatus.InFocus, Status("chrome", 4242));
    }

    [Fact]
    public void MessagesAreFoundByIdBeforeNameAndThroughTheNameMap()
    {
        Send("{\"ProcessName\":\"Opera\",\"Url\":\"https://by-name.org/\",\"IsPrivate\":true}",
            "{\"ProcessName\":\"Opera\",\"ProcessId\":31,\"Url\":\"https://by-id.org/\"}",
            "{\"ProcessName\":\"chrome\",\"Url\":\"https://chrome.org/\"}");

        Assert.Equal("by-id.org", WaitFor("opera", 31).DocumentGroupName);
        Assert.Equal("by-name.org", Ask("opera", 32).DocumentGroupName);
        Assert.Equal(ApplicationStatus.OutOfFocus, Status("opera", 32));
        Assert.Equal("chrome.org", Ask("chromium-browser", 99).DocumentGroupName);
        Assert.Equal("chrome.org", Ask("Kiwi", 98).DocumentGroupName);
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
        var process = "firefox" + Guid.NewGuid().ToString("N")[..6];
        Send($"{{\"ProcessName\":\"{process}\",\"DocumentType\":\"{type}\",\"Document\":\"{document}\",\"DocumentGroup\":{(group == null ? "null" : $"\"{group}\"")}}}");

        var info = WaitFor(process, 77);
        Assert.Equal((type, expectedGroup, expectedName), (info.DocumentType, info.DocumentGroupName, info.DocumentName));
    }

    [Fact]
    public void CachedMessagesExpireAfterAMinute()
    {
        Send("{\"ProcessName\":\"vivaldi\",\"ProcessId\":61,\"Url\":\"https://v.org/\"}");
        Assert.NotNull(WaitFor("vivaldi", 61));

        Thread.Sleep(TimeSpan.FromSeconds(61));
        Assert.Null(Ask("vivaldi", 61));
    }
}
