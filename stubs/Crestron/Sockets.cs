// Stand-in for Crestron.SimplSharp.CrestronSockets: TCPClient on real .NET sockets.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT = 0,
        SOCKET_STATUS_WAITING = 1,
        SOCKET_STATUS_CONNECTED = 2,
        SOCKET_STATUS_CONNECT_FAILED = 3,
        SOCKET_STATUS_BROKEN_REMOTELY = 4,
        SOCKET_STATUS_BROKEN_LOCALLY = 5
    }

    public enum SocketErrorCodes
    {
        SOCKET_OK = 0,
        SOCKET_NOT_CONNECTED = -2,
        SOCKET_CONNECTION_FAILED = -4,
        SOCKET_OPERATION_PENDING = -6
    }

    public delegate void TCPClientConnectCallback(TCPClient myTCPClient, object userObject);
    public delegate void TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived);
    public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient myTCPClient, SocketStatus clientSocketStatus);

    public class TCPClient : IDisposable
    {
        readonly string address;
        readonly int port;
        Socket socket;
        SocketStatus status = SocketStatus.SOCKET_STATUS_NO_CONNECT;

        public byte[] IncomingDataBuffer { get; private set; }
        public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;

        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            address = addressToConnectTo;
            port = portNumber;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public SocketStatus ClientStatus
        {
            get { return status; }
            private set
            {
                if (status == value)
                    return;
                status = value;
                var handler = SocketStatusChange;
                if (handler != null)
                    handler(this, value);
            }
        }

        public SocketErrorCodes ConnectToServer()
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (!s.ConnectAsync(address, port).Wait(5000))
                    throw new TimeoutException();
                socket = s;
                ClientStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (Exception)
            {
                s.Dispose();
                ClientStatus = SocketStatus.SOCKET_STATUS_CONNECT_FAILED;
                return SocketErrorCodes.SOCKET_CONNECTION_FAILED;
            }
        }

        public SocketErrorCodes ConnectToServerAsync(TCPClientConnectCallback callback, object userObject)
        {
            ThreadPool.QueueUserWorkItem(o => { ConnectToServer(); callback(this, userObject); });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            Socket s = socket;
            if (s == null || ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            try
            {
                s.Send(data, 0, length, SocketFlags.None);
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (Exception)
            {
                ClientStatus = SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY;
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
        }

        /// <summary>Blocks until data arrives; 0 when the connection is closed.</summary>
        public int ReceiveData()
        {
            Socket s = socket;
            if (s == null)
                return 0;
            try
            {
                int received = s.Receive(IncomingDataBuffer);
                if (received == 0)
                    ClientStatus = SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY;
                return received;
            }
            catch (Exception)
            {
                if (ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                    ClientStatus = SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY;
                return 0;
            }
        }

        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            ThreadPool.QueueUserWorkItem(o => callback(this, ReceiveData()));
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes DisconnectFromServer()
        {
            Socket s = Interlocked.Exchange(ref socket, null);
            if (s != null)
            {
                ClientStatus = SocketStatus.SOCKET_STATUS_BROKEN_LOCALLY;
                s.Dispose();
                ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            return SocketErrorCodes.SOCKET_OK;
        }

        public void Dispose()
        {
            DisconnectFromServer();
        }
    }
}
