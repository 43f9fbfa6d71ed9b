/*
 * Runs the whole program through ProcessorHost with a given config, then checks its log lines, its
 * BACnet object table and the answers to its console commands. The first test checks that hub
 * zones become named BACnet objects, that a rejected licence key drops to trial mode, and that the
 * id and port overrides reach the BACnet device. The second test checks that a missing config or
 * broken JSON is logged while the console keeps answering.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    public class StartupTests
    {
        [Fact]
        public void ConfiguredZonesBecomeSixBACnetObjectsEachAndAnInvalidKeyFallsBackToTrial()
        {
            var config = new
            {
                licenceKey = "AAAA-BBBB", idOverride = 7, portOverride = 47809, baseId = 2000, spanId = 10,
                cmHubs = new[] { new { ipAddress = "127.0.0.1", port = 1, zones = new[] {
                    new { index = 1, uid = "L1.100", name = "Office" }, new { index = 3, uid = "L1.101", name = "Den" } } } }
            };
            using (var host = new ProcessorHost(config))
            {
                host.WaitFor(@"Key invalid \[AAAA-BBBB\] - falling back to trial mode\.");
                var objects = host.Objects();
                string[] kinds = { "Current Temp", "Setpoint", "Mode", "State", "Fan Mode", "Fan State" };
                // Object ids follow baseId + zone index × spanId + kind number. Zone 1 gives 2011
                // to 2016, and zone 3 gives 2000 + 30 + 1 = 2031 up to 2036, in that order.
                Assert.Equal(Enumerable.Range(1, 6).Select(i => (uint)(2010 + i)).Concat(Enumerable.Range(1, 6).Select(i => (uint)(2030 + i))), objects.Keys);
                Assert.Equal(kinds.Select(k => "Office " + k).Concat(kinds.Select(k => "Den " + k)), objects.Values.Select(o => o.Item1));
                Assert.Contains("BACnet device 7 'HVAC Crestron Home Bridge' port 47809, registered: True", host.Run("BACLIST"));
                Assert.Contains("  ZoneIdx:03, Type:'cm', Name:'Den', Mode:'Off', Demand:'False'", host.Run("DEVLIST"));
            }
        }

        [Fact]
        public void MissingOrMalformedConfigIsLoggedAndTheProgramKeepsRunning()
        {
            using (var host = new ProcessorHost(null))
            {
                host.WaitFor("^Error: Config file not found\\.$");
                host.WaitFor("The config in invalid");
                Assert.Contains("Generic Bridges Defined:", host.Run("DEVLIST"));
            }
            // The JSON text is cut off, so it is reported as malformed rather than missing, and no
            // objects are made.
            using (var host = new ProcessorHost("{ \"baseId\": "))
            {
                host.WaitFor("^Error: Config file is malformed: ");
                Assert.Empty(host.Objects());
            }
        }
    }
}
