/*
 * Tests the socket plugin as a browser would use it. Each test opens a WebSocket on the fixture's
 * port, sends one JSON page message and keeps the connection open. It then polls the host's
 * tracking for the same process until a document appears. Answers are tab-separated: "document",
 * then type, group, name and title.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests;

[Collection("host")]
public class SocketTests(HostFixture fixture)
{
    // The connection stays open, as a browser extension's does. websocket-sharp on .NET loses a message that
    // arrives while it still opens the session (it hands it on with BeginInvoke), so the message waits a moment.
    async Task<ClientWebSocket> Send(string message)
    {
        var client = new ClientWebSocket();
        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{fixture.SocketPort}/"), CancellationToken.None);
        await Task.Delay(200);
        await client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
        return client;
    }

    async Task<string> TrackUntilFound(string processName, int processId)
    {
        // Tries up to 100 times at 100 ms apart, about ten seconds, because the message is handled
        // asynchronously.
        for (var attempt = 0; attempt < 100; attempt++)
        {
            var answer = fixture.Track(processName, processId, "");
            // "no document" only means the message has not been applied yet.
            if (answer != "no document")
                return answer;
            await Task.Delay(100);
        }
        return "no document";
    }

    [Fact]
    public async Task A_browser_page_is_the_document_of_its_process()
    {
        using var client = await Send("""{"ProcessName":"chrome","ProcessId":4242,"Url":"https://example.com/a/b","Title":"B"}""");

        // For a URL, the group is the host name and the name is the full URL. A different process
        // name and id does not see the page.
        Assert.Equal("document\tUrl\texample.com\thttps://example.com/a/b\tB", await TrackUntilFound("chrome", 4242));
        Assert.Equal("no document", fixture.Track("firefox", 4343, "B"));
    }

    [Fact]
    public async Task A_page_sent_without_process_id_is_found_by_mapped_process_name()
    {
        using var client = await Send("""{"ProcessName":"360se","Url":"https://example.org/x","Title":"X"}""");

        // The message names "360se" and has no id, yet it is found when "360chrome" is tracked
        // under an arbitrary id.
        Assert.Equal("document\tUrl\texample.org\thttps://example.org/x\tX", await TrackUntilFound("360chrome", 5151));
    }

    [Fact]
    public async Task File_and_own_document_types_take_their_group_from_the_message()
    {
        using var client = await Send("""{"ProcessName":"chrome","ProcessId":6001,"DocumentType":"File","Document":"/tmp/r.txt","Title":"R"}""");
        using var client2 = await Send("""{"ProcessName":"chrome","ProcessId":6002,"DocumentType":"Ticket","DocumentName":"T-1","DocumentGroup":"Project X"}""");

        // A File document takes its folder as the group.
        Assert.Equal("document\tFile\t/tmp\t/tmp/r.txt\tR", await TrackUntilFound("chrome", 6001));
        // For an own type, group and name come from DocumentGroup and DocumentName. A missing
        // title leaves the last field empty.
        Assert.Equal("document\tTicket\tProject X\tT-1\t", await TrackUntilFound("chrome", 6002));
    }

    [Fact]
    public async Task A_private_window_is_being_edited()
    {
        using var client = await Send("""{"ProcessName":"chrome","ProcessId":7001,"Url":"https://example.com/","IsPrivate":true}""");
        // Only waits for the message to be applied; the first line is not checked.
        await TrackUntilFound("chrome", 7001);

        // The last line of the host's answer carries the window's status.
        var status = fixture.Host.Track(new ApplicationInfo { ProcessName = "chrome", ProcessId = 7001, WindowTitle = "" }).Last();
        Assert.Equal("status\tEditing", status);
    }
}
