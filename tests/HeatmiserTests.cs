using System;
using System.Collections.Generic;
using System.Linq;
using Devices;
using Xunit;

namespace Tests
{
    public class HeatmiserTests
    {
        /// <summary>
        /// Stats are numbered from 1 in the order given: ("…", "Kitchen", "Lounge") makes Kitchen
        /// index 1 (objects 11xx) and Lounge index 2 (objects 12xx).
        /// </summary>
        static object Config(string hub, params string[] zones)
        {
            return new { hmHubs = new[] { new { ipAddress = hub, stats = zones.Select((z, i) => new { index = i + 1, name = z }) } } };
        }

        [Fact]
        public void HubZonesReachBACnetAndSetPointWritesReachTheHub()
        {
            using (var hub = new NeoHub("127.0.0.21"))
            {
                hub.Zones["Kitchen"] = new NeoHub.Zone { Temperature = 21.5, SetPoint = 20 };
                hub.Zones["Lounge"] = new NeoHub.Zone { Temperature = 19, SetPoint = 21 };
                using (var host = new ProcessorHost(Config("127.0.0.21", "Kitchen", "Lounge")))
                {
                    host.WaitForValue(1101, 215);
                    host.WaitForValue(1201, 190);
                    var objects = host.Objects();
                    // Kitchen at 21.5 is above its set point of 20, so 1104 reads 0; Lounge at 19
                    // is below 21, so 1204 reads 1.
                    Assert.Equal(new uint[] { 20, 1, 0 }, new uint[] { objects[1102].Item2, objects[1103].Item2, objects[1104].Item2 });
                    Assert.Equal(new uint[] { 21, 1, 1 }, new uint[] { objects[1202].Item2, objects[1203].Item2, objects[1204].Item2 });

                    host.Run("BACWRITE 1102 23");
                    ProcessorHost.Until(() => hub.Received.Any(c => c.Contains("SET_TEMP")));
                    // The exact JSON command the hub received, with the zone name in a list.
                    Assert.Contains("{\"SET_TEMP\": [23,[\"Kitchen\"]]}", hub.Received);
                    // The Lounge set point must stay unchanged by a write to the Kitchen zone.
                    Assert.Equal(21, hub.Zones["Lounge"].SetPoint);
                    Assert.Equal(23, hub.Zones["Kitchen"].SetPoint);
                    // With the set point now 23 and the temperature 21.5, 1104 changes from 0 to
                    // 1.
                    host.WaitForValue(1104, 1);
                }
            }
        }

        [Fact]
        public void ModeWritesTurnFrostOnAndBackToHeat()
        {
            using (var hub = new NeoHub("127.0.0.22"))
            {
                hub.Zones["Hall"] = new NeoHub.Zone { Temperature = 18, SetPoint = 20 };
                using (var host = new ProcessorHost(Config("127.0.0.22", "Hall")))
                {
                    host.WaitForValue(1101, 180);
                    // Writing 0 to the mode object should put the zone in standby on the hub.
                    host.Run("BACWRITE 1103 0");
                    ProcessorHost.Until(() => hub.Zones["Hall"].Standby);
                    Assert.True(hub.Zones["Hall"].Standby);
                    // In standby, 1104 reads 0 even though 18 is below the set point of 20.
                    host.WaitForValue(1104, 0);

                    host.Run("BACWRITE 1103 1");
                    // Takes the commands received after FROST_ON and keeps the text between the
                    // first pair of quotes, which is the command's JSON key. If there is no
                    // FROST_ON, FindIndex gives -1 and Skip(0) keeps every command.
                    Func<List<string>> sent = () => hub.Received.Skip(hub.Received.FindIndex(c => c.Contains("FROST_ON")) + 1).Select(c => c.Split('"')[1]).ToList();
                    // The two commands may arrive in either order, so only their presence is
                    // required.
                    ProcessorHost.Until(() => sent().Contains("FROST_OFF") && sent().Contains("HEAT"), 30, "FROST_OFF and HEAT, in any order");
                    ProcessorHost.Until(() => !hub.Zones["Hall"].Standby);
                    Assert.False(hub.Zones["Hall"].Standby);
                }
            }
        }

        [Fact]
        public void AZoneTheHubLacksStaysUnknownAndAHubThatIsNotListeningIsLogged()
        {
            using (var hub = new NeoHub("127.0.0.23"))
            {
                hub.Zones["Kitchen"] = new NeoHub.Zone { Temperature = 20, SetPoint = 20 };
                var config = new
                {
                    hmHubs = new[]
                    {
                        new { ipAddress = "127.0.0.23", stats = new[] { new { index = 1, name = "Kitchen" }, new { index = 2, name = "Attic" } } },
                        new { ipAddress = "127.0.0.24", stats = new[] { new { index = 3, name = "Garage" } } },
                    }
                };
                using (var host = new ProcessorHost(config))
                {
                    host.WaitForValue(1101, 200);
                    var devices = host.Run("DEVLIST");
                    // DEVLIST pads its columns, so the pair state and online state are matched
                    // together with their padding.
                    Assert.Contains(devices, l => l.StartsWith("  Kitchen ") && l.Contains("|    Paired|    Online|"));
                    Assert.Contains(devices, l => l.StartsWith("  Attic ") && l.Contains("|   Unknown|   Offline|"));

                    host.Run("HVACDEBUG HM BUS");
                    // With bus debug on, the unreachable hub leads to a socket send error line
                    // within 20 seconds.
                    host.WaitFor("^HM Debug: CmdInfo: Socket Send Error", 20);
                    Assert.Contains("Generic Bridges Defined:", host.Run("DEVLIST"));
                }
            }
        }
    }
}
