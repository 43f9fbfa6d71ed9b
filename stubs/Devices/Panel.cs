// Stand-in for a Crestron touch panel's console on TCP: a prompt, "ver" and "projectinfo".
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Devices
{
    public class Panel : TcpDevice
    {
        public string Prompt = "TSW-1070>";
        public string Version = "TSW-1070 [v3.002.1061#3.002.1061.001]";
        public string Project = "Lobby Panel.vtz";
        public string Date = "2026-11-30 09:12";

        public Panel(string address, int port) : base(address, port) { }

        protected override void Serve(NetworkStream stream)
        {
            Write(stream, "\r\n" + Prompt);
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                string reply = Feed(line, (char)b);
                if (reply != null)
                    Write(stream, reply);
            }
        }

        /// <summary>Adds a typed character to the line; at its end, the answer and the prompt.</summary>
        protected string Feed(StringBuilder line, char c)
        {
            if (c != '\r' && c != '\n')
            {
                line.Append(c);
                return null;
            }
            Log(line.ToString());
            string command = line.ToString().Trim();
            line.Clear();
            return Answer(command) + "\r\n" + Prompt;
        }

        /// <summary>The console's answer to one command line.</summary>
        public string Answer(string command)
        {
            // Commands other than these two, including ones a real panel's console accepts, all
            // get "Bad or Incomplete Command" here.
            switch (command.ToLower())
            {
                case "": return "";
                case "ver": return Version;
                case "projectinfo": return "VTZ=" + Project + "\r\nDate=" + Date;
                default: return "Bad or Incomplete Command";
            }
        }

        protected static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
