using System.Linq;
using Devices;
using Xunit;

namespace Tests
{
    public class CoolMasterTests
    {
        static object Config(int port)
        {
            return new
            {
                cmHubs = new[] { new { ipAddress = "127.0.0.1", port, zones = new[] {
                    new { index = 1, uid = "L1.100", name = "Office" }, new { index = 2, uid = "L1.101", name = "Bedroom" } } } }
            };
        }

        [Fact]
        public void UnitsReachBACnetAndModeSetPointAndFanWritesReachTheGateway()
        {
            using (var gateway = new CoolMasterNet("127.0.0.1", 0))
            {
                gateway.Units["L1.100"] = new CoolMasterNet.Unit { On = true, Mode = "Cool", SetPoint = 24, Temperature = 26.5, Fan = "Low" };
                gateway.Units["L1.101"] = new CoolMasterNet.Unit { On = false, Mode = "Heat", SetPoint = 20, Temperature = 23, Fan = "High" };
                using (var host = new ProcessorHost(Config(gateway.Port)))
                {
                    // The temperature 26.5 appears as 265 in tenths. This first wait is allowed 40
                    // seconds.
                    host.WaitForValue(1101, 265, 40);
                    host.WaitForValue(1106, 1);
                    // The Bedroom temperature of 23 appears as 230 even though that unit is off.
                    host.WaitForValue(1201, 230);
                    var objects = host.Objects();
                    // 1102 holds the set point of 24. Writing 2 to the mode object is shown below
                    // to send cool, so 1103 reading 2 matches this unit's Cool mode.
                    Assert.Equal(new uint[] { 24, 2, 2, 1 }, new uint[] { 1102, 1103, 1104, 1106 }.Select(i => objects[i].Item2));
                    // The unit is off, so it is listed with Mode 'Off' even though the gateway
                    // holds Heat for it.
                    Assert.Contains("  ZoneIdx:02, Type:'cm', Name:'Bedroom', Mode:'Off', Demand:'False'", host.Run("DEVLIST"));

                    host.Run("BACWRITE 1202 25");
                    host.Run("BACWRITE 1203 2");
                    ProcessorHost.Until(() => gateway.Received.Contains("temp L1.101 25.0"));
                    // Although the set point is written before the mode, the gateway receives on,
                    // then cool, then temp. The set point 25 is sent with one decimal as 25.0.
                    Assert.Equal(new[] { "on L1.101", "cool L1.101", "temp L1.101 25.0" }, gateway.Received.Where(c => c.Contains("L1.101")));
                    Assert.True(gateway.Units["L1.101"].On);
                    Assert.Equal("Cool", gateway.Units["L1.101"].Mode);

                    // Only commands received after this count are checked next.
                    int before = gateway.Received.Count;
                    host.Run("BACWRITE 1102 22");
                    host.Run("BACWRITE 1105 3");
                    ProcessorHost.Until(() => gateway.Units["L1.100"].Fan == "High");
                    Assert.Equal(new[] { "temp L1.100 22.0", "fspeed L1.100 h" }, gateway.Received.Skip(before).Where(c => c.Contains("L1.100")));
                    Assert.Equal(22, gateway.Units["L1.100"].SetPoint);
                }
            }
        }

        [Fact]
        public void AnUnreadableLineIsIgnoredAndAGatewayNotListeningIsRetriedAtTheNextKeepAlive()
        {
            // A probe takes a free port and is disposed at once, so nothing is listening on that
            // port when the host starts and it logs the warning.
            int port;
            using (var probe = new CoolMasterNet("127.0.0.1", 0))
                port = probe.Port;
            using (var host = new ProcessorHost(Config(port)))
            {
                host.WaitFor("^Warning: Unable to connect to CoolMasterNet on 127.0.0.1$", 30);
                // The gateway now opens on the same port, and the host must connect to it without
                // being restarted.
                using (var gateway = new CoolMasterNet("127.0.0.1", port))
                {
                    gateway.Units["L1.100"] = new CoolMasterNet.Unit { On = true, Mode = "Cool", SetPoint = 24, Temperature = 26 };
                    host.WaitFor("^Notice: Connected to CoolMasterNet on 127.0.0.1$", 30);
                    host.WaitForValue(1102, 24);

                    // CM bus debug is switched on so that the "ignoring" line is printed.
                    host.Run("HVACDEBUG CM BUS");
                    host.Run("BACWRITE 1102 40");
                    host.WaitFor("^CoolMaster: ignoring 'Error: Temperature out of range \\(16-32\\)'");
                    Assert.Equal(24, gateway.Units["L1.100"].SetPoint);
                }
            }
        }
    }
}
