// Starts one device stand-in, then serves until stopped. Settings are given on the command line:
//   neohub <address> <zone>=<temperature>/<set point> ...
//   coolmaster <address> <port> <uid>=<on|off>/<mode>/<set point>/<temperature>/<fan> ...
//   zentium <address> <port> <slave>=<op mode>/<set point x10>/<temperature x10> ...
//   panel <address> <port> [<ssh port> <username> <password>]
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Devices;

if (args.Length < 2)
{
    Console.WriteLine("Devices <neohub|coolmaster|zentium|panel> <address> [port] [unit=settings ...]");
    return 1;
}

var settings = args.Skip(args[0] == "neohub" ? 2 : 3).Where(a => a.Contains('=')).Select(a => a.Split('=')).Select(kv => new { Key = kv[0], Values = kv[1].Split('/') });
Func<string, double> number = s => double.Parse(s, CultureInfo.InvariantCulture);
IDisposable device;

switch (args[0])
{
    case "neohub":
        var hub = new NeoHub(args[1]);
        foreach (var z in settings)
            hub.Zones[z.Key] = new NeoHub.Zone { Temperature = number(z.Values[0]), SetPoint = number(z.Values[1]) };
        device = hub;
        break;
    case "coolmaster":
        var gateway = new CoolMasterNet(args[1], int.Parse(args[2]));
        foreach (var u in settings)
            gateway.Units[u.Key] = new CoolMasterNet.Unit { On = u.Values[0].ToLower() == "on", Mode = u.Values[1], SetPoint = number(u.Values[2]), Temperature = number(u.Values[3]), Fan = u.Values[4] };
        device = gateway;
        break;
    case "zentium":
        var bus = new ZentiumBus(args[1], int.Parse(args[2]));
        foreach (var t in settings)
            bus.Thermostats[byte.Parse(t.Key)] = new ZentiumBus.Thermostat { OpMode = int.Parse(t.Values[0]), SetPoint = int.Parse(t.Values[1]), Temperature = int.Parse(t.Values[2]) };
        device = bus;
        break;
    case "panel":
        device = args.Length < 6 ? new Panel(args[1], int.Parse(args[2])) : new PanelSsh(args[1], int.Parse(args[2]), int.Parse(args[3]), args[4], args[5]);
        break;
    default:
        Console.WriteLine("Unknown device '{0}'", args[0]);
        return 1;
}

Console.WriteLine("{0} listening on {1}", args[0], args[1]);
Thread.Sleep(Timeout.Infinite);
GC.KeepAlive(device);
return 0;
