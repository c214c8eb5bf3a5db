/*
 * Builds the single shared PluginHost that the "host" test collection runs against, along with its
 * surroundings. A fresh temporary folder holds the data and config folders, and environment
 * variables point at them. A free loopback port is chosen for the socket plugin. A local calendar
 * server is started, and its Google Calendar, Graph and EWS URLs are exported. All of this happens
 * before the host is constructed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using HostProgram;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests;

// One host program for the tests that run through it, with its user folders, socket port and calendar server on this machine.
public class HostFixture
{
    public string Home { get; } = Directory.CreateTempSubdirectory("plugins-tests").FullName;
    /// <summary>
    /// Read once per fixture, so the host and the socket tests agree on the same port.
    /// </summary>
    public int SocketPort { get; } = FreePort();
    public PluginHost Host { get; }

    public HostFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "local"));
        // The folder sits under the XDG data path set just above.
        Directory.CreateDirectory(Path.Combine(Home, "local", "Plugins.CustomTitle"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "roaming"));
        Environment.SetEnvironmentVariable("SOCKET_PLUGIN_PORT", SocketPort.ToString());
        var calendarServer = $"http://127.0.0.1:{FreePort()}";
        // Waits for the server to finish starting before its URLs are exported, so no plugin
        // request can arrive before it listens.
        CalendarServer.CalendarServer.Create(Path.Combine(AppContext.BaseDirectory, "calendars.json"), calendarServer).StartAsync().Wait();
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_API_URL", calendarServer + "/calendar/v3/");
        Environment.SetEnvironmentVariable("GRAPH_API_URL", calendarServer + "/v1.0/");
        Environment.SetEnvironmentVariable("EWS_URL", calendarServer + "/EWS/Exchange.asmx");
        Host = new PluginHost();
    }

    /// <summary>
    /// Returns only the first line of the host's answer to a tracked window.
    /// </summary>
    public string Track(string processName, int? processId, string title) =>
        Host.Track(new ApplicationInfo { ProcessName = processName, ProcessId = processId, WindowTitle = title }).First();

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused loopback port. The listener is stopped again so
    /// the port can be handed on.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// Test classes marked [Collection("host")] share one HostFixture instance and do not run in
/// parallel with each other.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
