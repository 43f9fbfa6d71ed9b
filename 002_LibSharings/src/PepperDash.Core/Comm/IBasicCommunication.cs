/*
 * Defines the text-channel and socket-status contracts that GenericTcpIpClient implements, and
 * their event argument types. CommunicationGather subscribes to a channel's TextReceived and turns
 * chunks of any size into delimiter-separated lines. Between chunks it keeps the unterminated tail
 * of the stream, so a line split across two chunks is raised once, whole, when its delimiter
 * arrives.
 */
using System;
using Crestron.SimplSharp.CrestronSockets;

namespace PepperDash.Core
{
    /// <summary>
    /// A text based communication method to a device
    /// </summary>
    public interface IBasicCommunication
    {
        event EventHandler<GenericCommMethodReceiveTextArgs> TextReceived;
        void SendText(string text);
        void Connect();
        void Disconnect();
    }

    /// <summary>
    /// A communication method that reports its socket status
    /// </summary>
    public interface ISocketStatus
    {
        event EventHandler<GenericSocketStatusChageEventArgs> ConnectionChange;
        SocketStatus ClientStatus { get; }
    }

    public class GenericSocketStatusChageEventArgs : EventArgs
    {
        public ISocketStatus Client { get; private set; }

        public GenericSocketStatusChageEventArgs(ISocketStatus client)
        {
            Client = client;
        }
    }

    public class GenericCommMethodReceiveTextArgs : EventArgs
    {
        public string Text { get; private set; }

        public GenericCommMethodReceiveTextArgs(string text)
        {
            Text = text;
        }
    }

    /// <summary>
    /// Collects incoming text and raises it one line at a time, split on the delimiter
    /// </summary>
    public class CommunicationGather
    {
        private readonly IBasicCommunication Port;
        private readonly string Delimiter;
        private string ReceiveBuffer = "";
        private bool Stopped;

        public event EventHandler<GenericCommMethodReceiveTextArgs> LineReceived;

        public CommunicationGather(IBasicCommunication port, string delimiter)
        {
            Port = port;
            Delimiter = delimiter;
            port.TextReceived += Port_TextReceived;
        }

        /// <summary>
        /// Stops gathering
        /// </summary>
        public void Stop()
        {
            Stopped = true;
            Port.TextReceived -= Port_TextReceived;
        }

        private void Port_TextReceived(object sender, GenericCommMethodReceiveTextArgs args)
        {
            string[] lines;
            lock (this)
            {
                // With delimiter "\r\n", buffer "ab" and chunk "c\r\nde", the split gives ["abc",
                // "de"]: "abc" is raised and "de" becomes the buffer. A chunk with no delimiter
                // gives one element, raises nothing and only grows the buffer.
                lines = (ReceiveBuffer + args.Text).Split(new[] { Delimiter }, StringSplitOptions.None);
                ReceiveBuffer = lines[lines.Length - 1];
            }
            var handler = LineReceived;
            // Handlers run outside the lock, and Stopped is checked again before each line, so
            // calling Stop from a handler drops the rest of this chunk's lines.
            for (int i = 0; handler != null && !Stopped && i < lines.Length - 1; i++)
            {
                handler(this, new GenericCommMethodReceiveTextArgs(lines[i]));
            }
        }
    }
}
