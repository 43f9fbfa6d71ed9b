// Stand-in for a Heatmiser neoHub: its JSON API on TCP 4242 (requests ended by NUL, replies ended by NUL).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class NeoHub : TcpDevice
    {
        public class Zone
        {
            public double Temperature;
            public double SetPoint;
            public bool Standby;
            public bool Heating { get { return !Standby && Temperature < SetPoint; } }
        }

        public readonly Dictionary<string, Zone> Zones = new Dictionary<string, Zone>();

        public NeoHub(string address, int port = 4242) : base(address, port) { }

        protected override void Serve(NetworkStream stream)
        {
            List<byte> request = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) > 0)
                request.Add((byte)b);
            string command = Encoding.ASCII.GetString(request.ToArray()).Trim();
            Log(command);
            byte[] reply = Encoding.ASCII.GetBytes(Answer(JObject.Parse(command)) + "\0");
            stream.Write(reply, 0, reply.Length);
        }

        string Answer(JObject request)
        {
            JProperty command = request.Properties().First();
            lock (Zones)
            {
                switch (command.Name)
                {
                    case "GET_ZONES":
                        return JsonConvert.SerializeObject(Zones.Keys.Select((name, i) => new { name, id = i + 1 }).ToDictionary(z => z.name, z => z.id));
                    case "INFO":
                        return new JObject(new JProperty("devices", new JArray(Zones.Select(z => Info(z.Key, z.Value))))).ToString(Formatting.None);
                    case "SET_TEMP":
                        foreach (Zone zone in Targets(command.Value[1]))
                            zone.SetPoint = command.Value[0].Value<double>();
                        return "{\"result\":\"temperature was set\"}";
                    case "FROST_ON":
                    case "FROST_OFF":
                        foreach (Zone zone in Targets(command.Value))
                            zone.Standby = command.Name == "FROST_ON";
                        return "{\"result\":\"" + (command.Name == "FROST_ON" ? "frost on" : "frost off") + "\"}";
                    default:
                        // Every other command gets a success text here and changes no zone, while
                        // a real hub carries out the commands it supports.
                        return "{\"result\":\"" + command.Name.ToLower() + " ok\"}";
                }
            }
        }

        IEnumerable<Zone> Targets(JToken names)
        {
            return names.Values<string>().Where(Zones.ContainsKey).Select(n => Zones[n]);
        }

        static JObject Info(string name, Zone zone)
        {
            // Apart from the name, the two temperatures, HEATING and STANDBY, each field is a
            // fixed value here, where a real neoHub reports each thermostat's own settings and
            // state.
            return JObject.FromObject(new Dictionary<string, object>
            {
                { "device", name }, { "VERSION_NUMBER", 2.49 }, { "HOLD_TIME", "0:00" }, { "HOLIDAY_DAYS", 0 },
                { "CURRENT_TEMPERATURE", zone.Temperature.ToString("0.0") }, { "CURRENT_SET_TEMPERATURE", zone.SetPoint.ToString("0.0") },
                { "CURRENT_FLOOR_TEMPERATURE", 127 }, { "COOLING_TEMPERATURE_IN_WHOLE_DEGREES", 0 }, { "COUNT_DOWN_TIME", "0:00" },
                { "SET_COUNTDOWN_TIME", 0 }, { "LOCK_PIN_NUMBER", 0 }, { "WRITE_COUNT", 12 }, { "OUTPUT_DELAY", 0 },
                { "MODULATION_LEVEL", 0 }, { "HUMIDITY", 0 }, { "PREHEAT_TIME", "0:00" }, { "MIN_TEMPERATURE", 5 },
                { "MAX_TEMPERATURE", 35 }, { "DEVICE_TYPE", 1 }, { "SENSOR_SELECTION", "Built In Air Sensor" },
                { "PROGRAM_MODE", "24HOURSFIXED" }, { "TIME_CLOCK_OVERIDE_BIT", false }, { "AWAY", false }, { "HOLIDAY", false },
                { "LOCK", false }, { "TEMPERATURE_FORMAT", false }, { "HOLD_TEMPERATURE", 0 },
                { "STAT_MODE", new Dictionary<string, bool> { { "THERMOSTAT", true } } },
                { "HEATING", zone.Heating }, { "COOLING", false }, { "STANDBY", zone.Standby }, { "OFFLINE", false }, { "TIMER", false },
            });
        }
    }
}
