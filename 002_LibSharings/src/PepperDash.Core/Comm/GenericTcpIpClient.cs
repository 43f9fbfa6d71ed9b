/*
 * Adapts a Crestron TCPClient to a text channel. Connect starts an asynchronous connect and, once
 * the socket reports connected, arms an asynchronous receive. The receive callback decodes each
 * chunk as ASCII, raises TextReceived and re-arms itself. SendText sends ASCII bytes
 * synchronously. Each socket status change is relayed as ConnectionChange, with this wrapper as
 * its client.
 */
using System;
using System.Text;
using Crestron.SimplSharp.CrestronSockets;

namespace PepperDash.Core
{
    /// <summary>
    /// A TCP/IP client to a device
    /// </summary>
    public class GenericTcpIpClient : IBasicCommunication, ISocketStatus
    {
        private readonly TCPClient Client;

        public string Key { get; private set; }

        public event EventHandler<GenericCommMethodReceiveTextArgs> TextReceived;
        public event EventHandler<GenericSocketStatusChageEventArgs> ConnectionChange;

        public GenericTcpIpClient(string key, string address, int port, int bufferSize)
        {
            Key = key;
            Client = new TCPClient(address, port, bufferSize);
            Client.SocketStatusChange += (c, status) =>
            {
                var handler = ConnectionChange;
                if (handler != null)
                    handler(this, new GenericSocketStatusChageEventArgs(this));
            };
        }

        public SocketStatus ClientStatus
        {
            get { return Client.ClientStatus; }
        }

        public void Connect()
        {
            Client.ConnectToServerAsync((c, o) =>
            {
                if (c.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                    c.ReceiveDataAsync(Receive);
            }, null);
        }

        public void Disconnect()
        {
            Client.DisconnectFromServer();
        }

        public void SendText(string text)
        {
            // Characters outside ASCII are sent as '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Client.SendData(bytes, bytes.Length);
        }

        private void Receive(TCPClient client, int count)
        {
            // A count of zero or less stops the loop, because no new receive is armed; reading
            // resumes only through another Connect.
            if (count <= 0)
                return;
            var handler = TextReceived;
            if (handler != null)
                handler(this, new GenericCommMethodReceiveTextArgs(Encoding.ASCII.GetString(client.IncomingDataBuffer, 0, count)));
            client.ReceiveDataAsync(Receive);
        }
    }
}
