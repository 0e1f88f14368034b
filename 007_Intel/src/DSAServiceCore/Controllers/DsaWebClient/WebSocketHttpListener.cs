using System;
using System.Configuration;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Helpers;
using WebSocketSharp.Server;

namespace DSAServiceCore.Controllers.DsaWebClient
{
    /// <summary>
    /// The WebSocket server that pushes messages to the web client, on 127.0.0.1 at the port
    /// that the appSettings key WebSocketPort names.
    /// </summary>
    public class WebSocketHttpListener
    {
        public const string PORT_SETTING_NAME = "WebSocketPort";
        private const string PATH = "/";

        private WebSocketServer _server;

        public bool StartListening()
        {
            try
            {
                int port = int.Parse(ConfigurationManager.AppSettings[PORT_SETTING_NAME]);
                _server = new WebSocketServer(System.Net.IPAddress.Loopback, port, false);
                _server.AddWebSocketService<WebClientBehavior>(PATH);
                _server.Start();
                return _server.IsListening;
            }
            catch (Exception ex)
            {
                Common.SafeLogError("Starting the WebSocket listener failed", ex, GetType());
                return false;
            }
        }

        public void StopListening()
        {
            _server?.Stop();
            _server = null;
            Common.SafeLogInfo("WebSocket service stopped", GetType());
        }

        /// <summary>
        /// Sends the message to every connected web client.
        /// </summary>
        public Task Broadcast(string message)
        {
            WebSocketServiceHost host = null;
            if (_server == null || !_server.WebSocketServices.TryGetServiceHost(PATH, out host))
            {
                throw new InvalidOperationException("The WebSocket listener is not running");
            }
            host.Sessions.Broadcast(message);
            return Task.CompletedTask;
        }

        private class WebClientBehavior : WebSocketBehavior
        {
        }
    }

    /// <summary>
    /// The listener for Windows 7 and older, whose HTTP.sys has no WebSocket support; the
    /// server above does not depend on it, so this one works the same way.
    /// </summary>
    public class Win7WebSocketHttpListener : WebSocketHttpListener
    {
    }
}
