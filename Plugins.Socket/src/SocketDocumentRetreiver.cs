/*
 * Answers document lookups for an application by its process name and id; creating it also creates
 * a DocumentSocketServer, which sets up the caches.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver: IDocumentRetreiver
    {
        readonly DocumentSocketServer _documentServer;

        public SocketDocumentRetreiver() => _documentServer = new DocumentSocketServer();

        public DocumentInfo? GetDocument(ApplicationInfo application) => DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
