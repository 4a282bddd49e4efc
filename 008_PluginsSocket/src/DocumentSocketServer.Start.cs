using System;
using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// Starts the server that the browser extension sends its messages to, unless it is listening already.
        /// </summary>
        private void StartSocketServer()
        {
            if (_webSocketServer != null && _webSocketServer.IsListening)
                return;

            try
            {
                _webSocketServer = new WebSocketServer(IPAddress.Loopback, _port);
                _webSocketServer.AddWebSocketService<DocumentExtension>("/");
                _webSocketServer.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }
}
