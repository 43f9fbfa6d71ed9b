using System;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Renci.SshNet;

namespace PepperDash.Core
{
    /// <summary>
    /// An SSH client to a device: password login and a shell stream
    /// </summary>
    public class GenericSshClient : IBasicCommunication, ISocketStatus
    {
        private readonly string Host;
        private readonly int Port;
        private readonly string Username;
        private readonly string Password;
        private SshClient Client;
        private ShellStream Stream;
        /// <summary>
        /// Starts disconnected. Only Connect, its failure path and Disconnect change it.
        /// </summary>
        private SocketStatus Status = SocketStatus.SOCKET_STATUS_NO_CONNECT;

        public string Key { get; private set; }

        public event EventHandler<GenericCommMethodReceiveTextArgs> TextReceived;
        public event EventHandler<GenericSocketStatusChageEventArgs> ConnectionChange;

        public GenericSshClient(string key, string hostname, int port, string username, string password)
        {
            Key = key;
            Host = hostname;
            Port = port;
            Username = username;
            Password = password;
        }

        public SocketStatus ClientStatus
        {
            get { return Status; }
            // Every assignment raises ConnectionChange, even when the new status equals the old
            // one.
            private set
            {
                Status = value;
                var handler = ConnectionChange;
                if (handler != null)
                    handler(this, new GenericSocketStatusChageEventArgs(this));
            }
        }

        public void Connect()
        {
            // Returns at once. The outcome arrives later through ConnectionChange, raised from the
            // worker thread.
            CrestronInvoke.BeginInvoke(o =>
            {
                try
                {
                    // Drops any earlier session first, so calling Connect again does not leave an
                    // old client or stream open.
                    ReleaseSession();
                    Client = new SshClient(new ConnectionInfo(Host, Port, Username, new PasswordAuthenticationMethod(Username, Password)));
                    Client.Connect();
                    // Shell of 80 columns by 24 rows with a 65534 byte buffer.
                    Stream = Client.CreateShellStream("PepperDash", 80, 24, 800, 600, 65534);
                    Stream.DataReceived += (s, e) =>
                    {
                        var handler = TextReceived;
                        if (handler != null)
                            handler(this, new GenericCommMethodReceiveTextArgs(Encoding.ASCII.GetString(e.Data)));
                    };
                    ClientStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                }
                catch (Exception ex)
                {
                    Debug.Console(1, "[{0}] SSH connection failed: {1}", Key, ex.Message);
                    // Failures are reported only through the status. No exception reaches the
                    // caller.
                    ClientStatus = SocketStatus.SOCKET_STATUS_CONNECT_FAILED;
                }
            });
        }

        public void Disconnect()
        {
            ReleaseSession();
            ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        }

        private void ReleaseSession()
        {
            if (Stream != null)
                Stream.Dispose();
            Stream = null;
            if (Client != null)
                Client.Dispose();
            Client = null;
        }

        public void SendText(string text)
        {
            // Text sent before the shell stream exists, or after Disconnect, is dropped without
            // notice.
            if (Stream == null)
                return;
            Stream.Write(text);
            Stream.Flush();
        }
    }
}
