// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ds.tools.lib
{
    /// <summary>
    /// Websocket client of the progress monitor, one per address. Messages are the JSON of a
    /// DSJobProgressNews.
    /// </summary>
    public class DSWebSocket
    {
        /// <summary>
        /// One instance per address, with a null address stored under an empty string; the
        /// dictionary itself serves as the lock.
        /// </summary>
        private static readonly Dictionary<string, DSWebSocket> instances = new Dictionary<string, DSWebSocket>();
        /// <summary>
        /// Bounds each connect, send and close.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly string address;

        /// <summary>
        /// Replaced by Connect whenever the old socket is no longer new.
        /// </summary>
        public ClientWebSocket clientWebSocket { get; private set; } = new ClientWebSocket();

        private DSWebSocket(string address)
        {
            this.address = address ?? string.Empty;
        }

        public static DSWebSocket GetInstance(string address)
        {
            lock (instances)
            {
                DSWebSocket instance;
                if (!instances.TryGetValue(address ?? string.Empty, out instance))
                {
                    instance = new DSWebSocket(address);
                    instances.Add(address ?? string.Empty, instance);
                }
                return instance;
            }
        }

        /// <summary>A closed or disposed socket is replaced by a new one before connecting.</summary>
        public void Connect()
        {
            // A ClientWebSocket can connect only once, from state None, so any used socket is
            // disposed and a fresh one created.
            if (clientWebSocket.State != WebSocketState.None)
            {
                clientWebSocket.Dispose();
                clientWebSocket = new ClientWebSocket();
            }
            using (var cts = new CancellationTokenSource(Timeout))
            {
                // Blocks until the connection is made or the timeout ends. A failure, including a
                // malformed address, is logged as 7103 and swallowed, so the caller must check
                // State.
                try { clientWebSocket.ConnectAsync(new Uri(address), cts.Token).Wait(); }
                catch (Exception ex)
                {
                    EvveRo.Default.DSUtilLog("[DS ERROR : 7103] Monitor websocket connection failed (" + address + ").", ex.Message, EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
                }
            }
        }

        public void SendData(DSJobProgressNews news)
        {
            // The whole JSON goes out as one complete text message.
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(news));
            using (var cts = new CancellationTokenSource(Timeout))
            {
                // Not caught here; a failure or timeout surfaces from Wait as an
                // AggregateException.
                clientWebSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cts.Token).Wait();
            }
        }

        public void CloseConnection()
        {
            // Only an open socket needs the close handshake.
            if (clientWebSocket.State != WebSocketState.Open)
                return;
            using (var cts = new CancellationTokenSource(Timeout))
            {
                // If the handshake fails or times out, the socket is aborted instead.
                try { clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cts.Token).Wait(); }
                catch (Exception) { clientWebSocket.Abort(); }
            }
        }
    }
}
