// Stand-in device plumbing: a TCP listener serving each connection on its own thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public abstract class TcpDevice : IDisposable
    {
        readonly TcpListener listener;
        readonly List<string> received = new List<string>();

        protected TcpDevice(string address, int port)
        {
            listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        /// <summary>Every command the device has received, in order.</summary>
        public List<string> Received { get { lock (received) { return new List<string>(received); } } }

        protected void Log(string command)
        {
            lock (received) { received.Add(command); }
            Console.WriteLine("{0} received: {1}", GetType().Name, command);
        }

        protected abstract void Serve(NetworkStream stream);

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (client)
                        {
                            try { Serve(client.GetStream()); }
                            catch (Exception) { }
                        }
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        public virtual void Dispose()
        {
            listener.Stop();
        }
    }
}
