using System;
using System.IO;
using System.Linq;
using Devices;
using Xunit;

namespace Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Serialized to JSON by ProcessorHost. The key is what HVACKEY echoes back and reports as
        /// not valid. The hub address is the one the NeoHub in the second test listens on; in the
        /// other tests nothing answers there. The single stat has index 1, and the assertions read
        /// its objects as 1101 onward.
        /// </summary>
        static readonly object Config = new
        {
            licenceKey = "NOT-A-KEY",
            hmHubs = new[] { new { ipAddress = "127.0.0.31", stats = new[] { new { index = 1, name = "Kitchen" } } } }
        };

        [Fact]
        public void SetValueHelpAndKey()
        {
            // Dispose kills the child process if it is still running and deletes its temporary
            // root.
            using (var host = new ProcessorHost(Config))
            {
                // Commands are typed only once startup has printed its trial-mode line, so they
                // are not sent while the program is still loading.
                host.WaitFor("falling back to trial mode");
                Assert.Equal(new[] { "Setting '1102' Analog Value to '25'" }, host.Run("SETVALUE 1102 25"));
                // Objects() parses BACLIST output, and Item2 is the present value, which shows the
                // SETVALUE really changed object 1102.
                Assert.Equal(25u, host.Objects()[1102].Item2);
                // The lower-case command is accepted. An unknown object still prints the "Setting"
                // line first, and only then the error.
                Assert.Equal(new[] { "Setting '9999' Analog Value to '1'", "SETVALUE - bad object?" }, host.Run("setvalue 9999 1"));
                Assert.Equal(new[] { "SETVALUE <BACnet Object Id> <Decimal Value>" }, host.Run("SETVALUE 1102"));

                // The lines are joined so that Contains searches for substrings across the whole
                // help text.
                var help = string.Join("\n", host.Run("HVACHELP"));
                Assert.Contains("Zenvatix HVAC Bridge for Crestron Home Manual", help);
                Assert.Contains("\\NVRAM\\chbconfig.json", help);
                Assert.Contains("HVACMODE <zone index>", help);

                var key = host.Run("HVACKEY");
                // The serial number is the processor TSID read as hexadecimal and printed in
                // decimal; a TSID of "1A" would be shown as 26.
                Assert.Contains("Serial number : " + Convert.ToInt64(Crestron.SimplSharp.Processor.Tsid, 16), key);
                // The label is 16 characters long, so a length above 20 requires more than four
                // characters of address after it.
                Assert.Contains(key, l => l.StartsWith("MAC Address   : ") && l.Length > 20);
                Assert.Contains("Key           : NOT-A-KEY", key);
                // The count is 1 because Config defines one stat.
                Assert.Contains("Stat Count    : 1", key);
                Assert.Contains("Key is        : NOT VALID", key);
            }
        }

        [Fact]
        public void DebugAndModeCommandsReachTheZoneOrSayWhatIsWrong()
        {
            using (var hub = new NeoHub("127.0.0.31"))
            {
                hub.Zones["Kitchen"] = new NeoHub.Zone { Temperature = 19, SetPoint = 21 };
                using (var host = new ProcessorHost(Config))
                {
                    // The Kitchen temperature of 19 appears as 190 (tenths). Waiting for it
                    // ensures the hub has been polled before any debug output is expected.
                    host.WaitForValue(1101, 190);
                    // Index 1 is checked because the usage line is the second line printed; the
                    // first is not checked.
                    Assert.Equal("HVACDEBUG <HM|CM|PB> <OFF|STAT|BUS|BRI|ALL>", host.Run("HVACDEBUG")[1]);
                    Assert.Contains("HVACDEBUG: Unknown debug code. Use HVACDEBUG ? for help.", host.Run("HVACDEBUG HM LOUD"));
                    // The messages, including their double space, must match exactly.
                    Assert.Contains("HVACDEBUG: Unknown device code.  Use HVACDEBUG ? for help.", host.Run("HVACDEBUG XX BUS"));
                    Assert.Contains("Setting Debug for Heating 'Kitchen' to 'Bus'", host.Run("HVACDEBUG hm bus"));
                    // The anchored pattern waits up to 15 seconds for a poll of the hub to print
                    // the bus debug line.
                    host.WaitFor("^HM Debug: CmdInfo : Successful Response$", 15);

                    Assert.Contains("HVACMODE <ZoneIndex> <OFF|COOL|HEAT|AUTO>", host.Run("HVACMODE"));
                    Assert.Contains("HVACMODE: Unknown mode. Use HVACMODE ? for help.", host.Run("HVACMODE 1 WARM"));
                    Assert.Contains("HVACMODE: Bad zone index. Use HVACMODE ? for help.", host.Run("HVACMODE one OFF"));
                    // Index 4 is a number but matches no configured zone, which gives a different
                    // message from the non-numeric "one" above.
                    Assert.Contains("HVACMODE: Unknown device name.  Use HVACMODE ? for help.", host.Run("HVACMODE 4 OFF"));
                    Assert.Contains("Setting operating mode for '1:Kitchen' to 'Off'", host.Run("HVACMODE 1 off"));
                    ProcessorHost.Until(() => hub.Zones["Kitchen"].Standby);
                }
            }
        }

        [Fact]
        public void ProgramStopUnregistersTheBACnetDevice()
        {
            using (var host = new ProcessorHost(Config))
            {
                host.WaitFor("falling back to trial mode");
                Assert.Contains("registered: True", host.Run("BACLIST")[0]);
                // Stop closes standard input. The host then raises the Stopping status and prints
                // the registration state, which must have changed from True to False.
                Assert.Contains("Program stopped; BACnet device registered: False", host.Stop());
            }
        }

        [Fact]
        public void TrialExpiryRemovesEveryBACnetObject()
        {
            // The program runs inside this test process, not through ProcessorHost, so the test
            // creates its own root and points CRESTRON_ROOT at it. That variable stays set for the
            // rest of the test process.
            string root = Path.Combine(Path.GetTempPath(), "chb-trial-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "NVRAM"));
            File.WriteAllText(Path.Combine(root, "NVRAM", "chbconfig.json"), Newtonsoft.Json.JsonConvert.SerializeObject(Config));
            Environment.SetEnvironmentVariable("CRESTRON_ROOT", root);

            var program = new Zenvatix.SimplSharpPro.CrestronHomeBridge.ControlSystem();
            program.InitializeSystem();
            var device = program.ControllerBACnetDevice.HostDevice;
            // The test expects six objects for this one-stat config before it continues.
            ProcessorHost.Until(() => device.Objects().Count == 6);

            // The trial-expiry handler is called directly rather than waiting for it to be
            // triggered, and afterwards every object must be gone.
            program.OnTrialExpired(null);
            Assert.Empty(device.Objects());
            Directory.Delete(root, true);
        }
    }
}
