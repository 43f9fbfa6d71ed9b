using System;
using System.Linq;
using System.Threading;
using Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PepperDash.Core.PortalSync;
using Xunit;

namespace Tests
{
    public class PortalSyncTests
    {
        /// <summary>
        /// Blocks for up to 30 seconds on the completion callback and fails the test if it is never
        /// called.
        /// </summary>
        static PortalScriptResult Run(string script)
        {
            var result = new PortalScriptResult(JsonConvert.DeserializeObject<PortalScript>(script));
            var done = new ManualResetEventSlim();
            result.Run(done.Set);
            Assert.True(done.Wait(30000), "the script never completed");
            return result;
        }

        static JToken Steps(PortalScriptResult result, string key)
        {
            // Picks the "steps" object of the device whose key matches; First throws if no device
            // has that key.
            return JObject.Parse(JsonConvert.SerializeObject(result))["devices"].First(d => (string)d["key"] == key)["steps"];
        }

        [Fact]
        public void ProcessorStepsReportFirmwareAddressAndSerialAndAnUnknownStepFails()
        {
            var steps = Steps(Run(@"{ ""devices"": [ { ""key"": ""processor"", ""steps"": {
                ""fw"": { ""command"": ""processorFirmwareVersion"" }, ""ip"": { ""command"": ""processorIpAddress"" },
                ""sn"": { ""command"": ""processorSerialNumber"" }, ""x"": { ""command"": ""reboot"" } } } ] }"), "processor");

            Assert.Equal(Crestron.SimplSharp.InitialParametersClass.FirmwareVersion, (string)steps["fw"]["value"]);
            // The address must be four dotted numbers.
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", (string)steps["ip"]["value"]);
            // The serial number is the processor TSID read as hexadecimal and given as a decimal
            // string.
            Assert.Equal(Convert.ToInt64(Crestron.SimplSharp.Processor.Tsid, 16).ToString(), (string)steps["sn"]["value"]);
            Assert.True((bool)steps["sn"]["success"]);
            // An unknown command does not stop the script. Only that step fails, with the error
            // text below.
            Assert.False((bool)steps["x"]["success"]);
            Assert.Equal("Unknown command 'reboot'", (string)steps["x"]["error"]);
        }

        /// <summary>
        /// A shared JSON fragment with three steps. In this verbatim string, \r and \\S reach the
        /// JSON as escapes, so the command sends ver followed by a carriage return, and the pattern
        /// sees \S. The cycle reads replies line by line and captures the first token before " [v":
        /// a line beginning "TSW-1070 [v" gives "model TSW-1070".
        /// </summary>
        const string PanelSteps = @"""steps"": { ""fw"": { ""command"": ""firmwareVersion"" }, ""project"": { ""command"": ""touchpanelProject"" },
            ""cycle"": { ""command"": ""commandCycle"", ""parameters"": { ""stringToSend"": ""ver\r"", ""type"": ""lineAtATime"",
              ""lineAtATime"": { ""matchLines"": [ { ""matchAndCapture"": ""^(\\S+) \\[v"" } ], ""responseFormatString"": ""model {0}"" } } } }";

        [Fact]
        public void TcpIpAndIpIdDevicesAnswerTheirStepsAndAnUnreachableDeviceFailsEveryStep()
        {
            Environment.SetEnvironmentVariable("CRESTRON_IPTABLE", "0a=127.0.0.1,1F=127.0.0.41");
            using (var tcp = new Panel("127.0.0.1", 0))
            using (var ipid = new Panel("127.0.0.41", 41795) { Project = "Boardroom.vtz" })
            {
                int closed;
                // The probe's port is closed once it is disposed, so the "gone" device cannot
                // connect.
                using (var probe = new Panel("127.0.0.1", 0))
                    closed = probe.Port;
                var result = Run(@"{ ""devices"": [
                    { ""key"": ""tcp"", ""control"": { ""method"": ""tcpIp"", ""endOfLineString"": ""\r\n"", ""deviceReadyResponsePattern"": ""TSW-1070>"",
                      ""tcpSshProperties"": { ""address"": ""127.0.0.1"", ""port"": " + tcp.Port + @" } }, " + PanelSteps + @" },
                    { ""key"": ""ipid"", ""control"": { ""method"": ""ipId"", ""ipid"": ""1F"", ""endOfLineString"": ""\r\n"" },
                      ""steps"": { ""project"": { ""command"": ""touchpanelProject"" } } },
                    { ""key"": ""gone"", ""control"": { ""method"": ""tcpIp"", ""endOfLineString"": ""\r\n"",
                      ""tcpSshProperties"": { ""address"": ""127.0.0.1"", ""port"": " + closed + @" } }, " + PanelSteps + @" } ] }");

                var steps = Steps(result, "tcp");
                Assert.Equal("3.002.1061.001", (string)steps["fw"]["value"]);
                Assert.Equal("Lobby Panel.vtz-2026-11-30 09:12", (string)steps["project"]["value"]);
                Assert.Equal("model TSW-1070", (string)steps["cycle"]["value"]);
                // These are the last four commands the panel received, in order: an empty line,
                // ver, projectinfo and the cycle's ver.
                Assert.Equal(new[] { "", "ver", "projectinfo", "ver" }, tcp.Received.Skip(tcp.Received.Count - 4));

                Assert.Equal("Boardroom.vtz-2026-11-30 09:12", (string)Steps(result, "ipid")["project"]["value"]);

                var failed = Steps(result, "gone");
                // When the connection fails, every step fails with the same error rather than the
                // script stopping.
                Assert.All(new[] { "fw", "project", "cycle" }, k => Assert.Equal("Connection failure", (string)failed[k]["error"]));
            }
        }

        [Fact]
        public void SshDevicesAnswerAfterLoginAndAWrongPasswordFailsEveryStep()
        {
            int sshPort;
            using (var probe = new Panel("127.0.0.1", 0))
                sshPort = probe.Port;
            using (var panel = new PanelSsh("127.0.0.1", 0, sshPort, "admin", "s3cret"))
            {
                // Builds one SSH device entry with the given key and password around the shared
                // steps.
                Func<string, string, string> device = (key, password) => @"{ ""key"": """ + key + @""", ""control"": { ""method"": ""ssh"", ""endOfLineString"": ""\r\n"",
                    ""deviceReadyResponsePattern"": ""TSW-1070>"", ""tcpSshProperties"": { ""address"": ""127.0.0.1"", ""port"": " + sshPort + @",
                    ""username"": ""admin"", ""password"": """ + password + @""" } }, " + PanelSteps + " }";
                var result = Run(@"{ ""devices"": [ " + device("ssh", "s3cret") + ", " + device("intruder", "guess") + " ] }");

                var steps = Steps(result, "ssh");
                Assert.Equal("3.002.1061.001", (string)steps["fw"]["value"]);
                Assert.Equal("Lobby Panel.vtz-2026-11-30 09:12", (string)steps["project"]["value"]);
                var failed = Steps(result, "intruder");
                Assert.All(new[] { "fw", "project", "cycle" }, k => Assert.Equal("Connection failure", (string)failed[k]["error"]));
            }
        }

        [Fact]
        public void StepParametersDeserialiseIntoTheAskedType()
        {
            // One parameters object holds the fields of several parameter types; each
            // GetParameters<T> reads only the fields its type defines.
            var step = JsonConvert.DeserializeObject<PortalScriptStep>(@"{ ""command"": ""x"", ""parameters"": { ""user_file"": ""/user/a.json"", ""slot"": 2, ""program_file"": ""app.cpz"", ""CommandString"": ""ver"" } }");
            Assert.Equal("/user/a.json", step.GetParameters<FilePathStepParameters>().Path);
            Assert.Equal("ver", step.GetParameters<ProcessorCommandStepParameters>().CommandString);
            var program = step.GetParameters<ProgramFileStepParameters>();
            Assert.Equal(2, program.Slot);
            Assert.Equal("app.cpz", program.Path);
            // The base StepParameters type gives null.
            Assert.Null(step.GetParameters<StepParameters>());

            // The integer test-mode property set to 1 shows through TestMode as true.
            var client = new SPlusPepperDashPortalSyncClient { UTestMode = 1 };
            Assert.True(client.TestMode);
        }
    }
}
