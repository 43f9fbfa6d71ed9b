/*
 * Sends one command per TCP connection to the hub at Address and hands the reply back to
 * subscribers. Connect wraps a new client and the command in a PendingRequest and starts an
 * asynchronous connect. OnConnected then writes the command's JSON payload, starts a two-second
 * timeout timer and reads until a zero byte arrives. OnTimeout and OnConnected share that request
 * object and can both try to dispose its timer, so DisposeTimer runs under a lock shared by every
 * instance. A good reply is written back into the command and passed to each subscribed
 * ResponseHandler, and status holds the text of the latest outcome.
 */
namespace Zenvatix.SimplSharpPro.CrestronHomeBridge {
    using System;
    using Crestron.SimplSharp.CrestronSockets;
    using Crestron.SimplSharp;
    using System.Text;

    internal sealed class HubConnection {
        public delegate void ResponseHandler(CommandBase command);

        public string Address;
        private string status;
        private ResponseHandler responseHandler;
        private DebugLevel debugLevel;
        /// <summary>
        /// Static, so one lock covers the timers of all connections.
        /// </summary>
        private static CCriticalSection timerLock = new CCriticalSection();

        public DebugLevel GetDebugLevel() {
            return debugLevel;
        }

        public void SetDebugLevel(DebugLevel level) {
            debugLevel = level;
        }

        private void DebugPrint(string message, object[] args) {
            // Prints at any level other than Off.
            if (GetDebugLevel() != DebugLevel.Off) {
                CrestronConsole.PrintLine("HM Debug: " + message, args);
            }
        }

        public string GetStatus() {
            return status;
        }

        /// <summary>
        /// Synchronized locks this instance, so concurrent add and remove calls cannot lose a
        /// handler from the combined delegate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddResponseHandler(ResponseHandler handler) {
            responseHandler += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveResponseHandler(ResponseHandler handler) {
            responseHandler -= handler;
        }

        /// <summary>
        /// Returns true when the connect result is OK or pending, which only means the attempt has
        /// started; the reply arrives later in OnConnected. Returns false for a null Address, a
        /// thrown exception or any other socket code.
        /// </summary>
        public bool Connect(CommandBase command) {
            SocketErrorCodes connectResult;
            PendingRequest request;
            if (Address != null) {
                try {
                    // A fresh client with a 4096-byte buffer is made for each command, and the
                    // request travels as the callback state.
                    request = new PendingRequest(new TCPClient(Address, 4242, 4096), command);
                    connectResult = request.Client.ConnectToServerAsync(OnConnected, request);
                } catch {
                    status = command.ToString() + ": Unable to connect to Heatmiser Hub - " + Address;
                    DebugPrint(status, new object[0]);
                    return false;
                }
            } else {
                status = command.ToString() + " : Unable to connect to Heatmiser Hub - NULL Address";
                DebugPrint(status, new object[0]);
                return false;
            }
            switch (connectResult) {
            case SocketErrorCodes.SOCKET_OPERATION_PENDING:
            case SocketErrorCodes.SOCKET_OK:
                status = command.ToString() + ": Sent";
                DebugPrint(status, new object[0]);
                return true;
            default:
                status = command.ToString() + ": Socket Connect Error " + connectResult;
                DebugPrint(status, new object[0]);
                // No callback will run for this client, so it is released here.
                request.Client.Dispose();
                return false;
            }
        }

        private void OnConnected(TCPClient client, object state) {
            PendingRequest request = (PendingRequest)state;
            int received;
            string response;
            // The payload is ended with a zero byte and a carriage return.
            string message = request.Command.GetJsonPayload() + "\0\r";
            // ASCII encoding gives one byte per character, so message.Length equals the byte count
            // sent.
            SocketErrorCodes sendResult = client.SendData(Encoding.ASCII.GetBytes(message), message.Length);
            if (sendResult != SocketErrorCodes.SOCKET_OK) {
                status = request.Command.ToString() + ": Socket Send Error " + sendResult;
                DebugPrint(status, new object[0]);
                request.Client.DisconnectFromServer();
                request.Client.Dispose();
                return;
            }
            // The 2000 ms timer is started only after the send has succeeded.
            request.TimeoutTimer = new CTimer(OnTimeout, request, 2000L);
            response = "";
            received = 0;
            bool done = false;
            do {
                received = client.ReceiveData();
                if (received > 0) {
                    response += Encoding.ASCII.GetString(client.IncomingDataBuffer, 0, received);
                    // Only the bytes of the latest chunk are scanned; a zero byte anywhere in them
                    // ends the loop.
                    if (IndexOf(request.Client.IncomingDataBuffer, (byte)0, received) >= 0) {
                        done = true;
                    }
                }
            }
            while (received > 0 && !done);
            DisposeTimer(request);
            // OnTimeout has already disconnected and disposed the client, so this path returns
            // without doing that again.
            if (request.TimedOut) {
                status = request.Command.ToString() + " : Socket Timeout";
                DebugPrint(status, new object[0]);
                return;
            }
            if (done) {
                status = request.Command.ToString() + " : Successful Response";
                DebugPrint(status, new object[0]);
                // The text passed back includes the zero byte and anything that followed it in the
                // final chunk.
                request.Command.SetJsonPayload(response);
                if (responseHandler != null) {
                    responseHandler(request.Command);
                }
            } else {
                status = request.Command.ToString() + " : Bad Response";
                DebugPrint(status, new object[0]);
            }
            request.Client.DisconnectFromServer();
            request.Client.Dispose();
        }

        /// <summary>
        /// The null check runs under the lock, so only the first caller stops and disposes the
        /// timer and the second finds it null.
        /// </summary>
        private static void DisposeTimer(PendingRequest request) {
            try {
                timerLock.Enter();
                if (request.TimeoutTimer != null) {
                    request.TimeoutTimer.Stop();
                    request.TimeoutTimer.Dispose();
                    request.TimeoutTimer = null;
                }
            } catch (Exception ex) {
                // The exception is logged rather than rethrown, and the finally block still
                // releases the lock.
                ErrorLog.Error("HVAC Neo timer disposal error caught (and hidden!): " + ex.Message);
            } finally {
                timerLock.Leave();
            }
        }

        private void OnTimeout(object state) {
            PendingRequest request = (PendingRequest)state;
            request.TimedOut = true;
            DisposeTimer(request);
            request.Client.DisconnectFromServer();
            request.Client.Dispose();
        }

        /// <summary>
        /// Linear search over the first count bytes; returns -1 when the value is absent, including
        /// when count is 0.
        /// </summary>
        private static int IndexOf(byte[] buffer, byte value, int count) {
            for (int index = 0; index < count; ++index) {
                if (buffer[index] == value) {
                    return index;
                }
            }
            return -1;
        }
    }
}
