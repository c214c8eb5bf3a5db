/*
 * Starts the WebSocket server that serves DocumentExtension at the root path, on the loopback
 * address only and without TLS.
 */
using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        const int DefaultSocketPort = 41200;

        /// <summary>
        /// A missing or non-numeric SOCKET_PLUGIN_PORT gives the default port.
        /// </summary>
        static int SocketPortSetting =>
            int.TryParse(Environment.GetEnvironmentVariable("SOCKET_PLUGIN_PORT"), out var port) ? port : DefaultSocketPort;

        void Start()
        {
            lock (_mapProcessNames)
            {
                if (_server?.IsListening == true)
                    return;

                try
                {
                    _server = new WebSocketServer(IPAddress.Loopback, _socketPort, false);
                    _server.AddWebSocketService<DocumentExtension>("/");
                    _server.Start();
                }
                catch (Exception ex)
                {
                    // Errors are logged, not thrown, so a failed start leaves the server not
                    // listening, and a later Start tries again.
                    ApplicationLog.WriteError(ex);
                }
            }
        }
    }
}
