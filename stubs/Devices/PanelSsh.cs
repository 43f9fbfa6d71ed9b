// Stand-in for a Crestron touch panel's console over SSH (password login, a shell), on the
// Microsoft.DevTunnels.Ssh server.
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Tcp;

namespace Devices
{
    public class PanelSsh : Panel
    {
        readonly SshServer server;

        public PanelSsh(string address, int port, int sshPort, string username, string password) : base(address, port)
        {
            server = new SshServer(new SshSessionConfiguration(), new TraceSource("panel-ssh"));
            // A new host key is generated each time a PanelSsh is built, so clients see a
            // different key on every run, unlike a real panel, whose host key stays the same
            // across restarts.
            server.Credentials = new SshServerCredentials(SshAlgorithms.PublicKey.ECDsaSha2Nistp384.GenerateKeyPair());
            server.SessionAuthenticating += (s, e) =>
            {
                if (e.AuthenticationType == SshAuthenticationType.ClientPassword && e.Username == username && e.Password == password)
                    e.AuthenticationTask = Task.FromResult(new ClaimsPrincipal());
            };
            server.ChannelOpening += (s, e) => Shell(e.Channel);
            server.AcceptSessionsAsync(sshPort, IPAddress.Parse(address));
        }

        void Shell(SshChannel channel)
        {
            StringBuilder line = new StringBuilder();
            Task sending = Task.CompletedTask;
            Action<string> send = text =>
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                lock (line) { sending = sending.ContinueWith(t => channel.SendAsync(Microsoft.DevTunnels.Ssh.Buffer.From(bytes), CancellationToken.None)).Unwrap(); }
            };
            channel.Request += (s, e) =>
            {
                e.IsAuthorized = e.RequestType == "pty-req" || e.RequestType == "shell";
                if (e.RequestType == "shell")
                    send("\r\n" + Prompt);
            };
            channel.DataReceived += (s, data) =>
            {
                foreach (byte b in data.ToArray())
                {
                    string reply = Feed(line, (char)b);
                    if (reply != null)
                        send(reply);
                }
                channel.AdjustWindow((uint)data.Count);
            };
        }

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }
    }
}
