// Stand-in for a CoolAutomation CoolMasterNet gateway: its ASCII protocol on TCP (commands ended by LF,
// replies in CR LF lines, then OK and a '>' prompt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Devices
{
    public class CoolMasterNet : TcpDevice
    {
        public class Unit
        {
            public bool On;
            public double SetPoint;
            public double Temperature;
            public string Fan = "Low";
            public string Mode = "Cool";

            public bool Demand
            {
                get
                {
                    return On && ((Mode == "Cool" && Temperature > SetPoint) || (Mode == "Heat" && Temperature < SetPoint) ||
                        (Mode == "Auto" && Temperature != SetPoint));
                }
            }
        }

        static readonly Dictionary<string, string> FanSpeeds = new Dictionary<string, string>
        {
            { "v", "VLow" }, { "l", "Low" }, { "m", "Med" }, { "h", "High" }, { "a", "Auto" }
        };

        public readonly Dictionary<string, Unit> Units = new Dictionary<string, Unit>(StringComparer.OrdinalIgnoreCase);

        public CoolMasterNet(string address, int port) : base(address, port) { }

        protected override void Serve(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                Log(line.Trim());
                byte[] reply = Encoding.ASCII.GetBytes(Answer(line.Trim().Split(' ')) + "\r\n>");
                stream.Write(reply, 0, reply.Length);
            }
        }

        string Answer(string[] args)
        {
            lock (Units)
            {
                if (args[0] == "ls2")
                {
                    var units = Units.Where(u => args.Length == 1 || u.Key.Equals(args[1], StringComparison.OrdinalIgnoreCase));
                    return string.Concat(units.Select(u => string.Format(CultureInfo.InvariantCulture, "{0} {1,-3} {2:0.0}C {3:0.0}C {4,-4} {5,-4} OK   - {6}\r\n",
                        u.Key, u.Value.On ? "ON" : "OFF", u.Value.SetPoint, u.Value.Temperature, u.Value.Fan, u.Value.Mode, u.Value.Demand ? 1 : 0))) + "OK";
                }
                Unit unit;
                if (args.Length < 2 || !Units.TryGetValue(args[1], out unit))
                    return "Unknown command or unit";
                switch (args[0])
                {
                    case "on": unit.On = true; break;
                    case "off": unit.On = false; break;
                    case "cool": case "heat": case "fan": case "dry": case "auto":
                        unit.Mode = char.ToUpper(args[0][0]) + args[0].Substring(1);
                        break;
                    case "temp":
                        double t;
                        if (args.Length < 3 || !double.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out t) || t < 16 || t > 32)
                            return "Error: Temperature out of range (16-32)";
                        unit.SetPoint = t;
                        break;
                    case "fspeed":
                        string fan;
                        if (args.Length < 3 || !FanSpeeds.TryGetValue(args[2].ToLower(), out fan))
                            return "Error: Unknown fan speed";
                        unit.Fan = fan;
                        break;
                    default:
                        return "Unknown command or unit";
                }
                return "OK";
            }
        }
    }
}
