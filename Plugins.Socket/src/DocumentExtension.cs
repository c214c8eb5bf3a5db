/*
 * Receives JSON messages on a WebSocket connection, turns each one into a BrowserMessage and
 * stores it in one of DocumentSocketServer's shared static caches for later lookups.
 */
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension() => IgnoreExtensions = true;

        protected override void OnMessage(MessageEventArgs e)
        {
            var document = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

            switch (document!.ProcessId)
            {
                case null:
                    // Without a process id, the key is the lowercased name mapped through
                    // _mapProcessNames, so 360se and 360chromehost both land under 360chrome; a
                    // newer message replaces the old one.
                    DocumentSocketServer.DocumentCacheByProcessName[DocumentSocketServer._mapProcessNames.GetValueOrDefault(document.ProcessName!.ToLower()) ?? document.ProcessName!.ToLower()] = document;
                    break;

                default:
                    DocumentSocketServer.DocumentCacheById[document.ProcessId] = document;
                    break;
            }
        }

        protected override void OnOpen()
        {

        }

        protected override void OnClose(CloseEventArgs e)
        {

        }

        protected override void OnError(ErrorEventArgs e)
        {

        }
    }
}
