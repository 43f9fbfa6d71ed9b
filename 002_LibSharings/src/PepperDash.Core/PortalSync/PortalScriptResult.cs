/*
 * Runs a portal script against a set of devices and gathers per-device, per-step results for JSON
 * output. PortalScriptResult builds one PortalScriptDeviceResult per script device, and its Run
 * starts them all on a background thread. Each device either runs its steps directly or first
 * opens a TCP, IP ID or SSH connection and waits for it, and for an optional ready prompt, under a
 * 15-second fail timer. It then runs its steps one at a time, each step's callback starting the
 * next. When all steps finish or the connection fails, the device disconnects and signals the
 * parent, which calls the caller's callback once every device reports Completed.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PepperDash.Core;
using PepperDash.Essentials.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Script configuration for one device: its identity, its steps keyed by name, and the control
    /// settings that decide whether and how a connection is opened before the steps run.
    /// </summary>
    public class PortalScriptDevice
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("steps")]
        public Dictionary<string, PortalScriptStep> Steps { get; set; }

        [JsonProperty("control")]
        public ControlPropertiesConfig Control { get; set; }
    }

    /// <summary>
    /// Top-level result of a script run, holding one device result per script device.
    /// </summary>
    public class PortalScriptResult
    {
        [JsonProperty("devices")]
        public List<PortalScriptDeviceResult> Devices { get; set; }

        /// <summary>
        /// Static and replaced by every new PortalScriptResult, so all instances share whichever
        /// ProcessorProgReg was built last.
        /// </summary>
        [JsonIgnore]
        public static ProcessorProgReg ProgramsData { get; private set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        [JsonProperty("startRunTime")]
        public DateTime StartRunTime { get; set; }

        /// <summary>
        /// Not serialized itself; it reaches the JSON only through ElapsedSeconds.
        /// </summary>
        [JsonIgnore]
        public DateTime EndRunTime { get; set; }

        [JsonProperty("elapsedSeconds")]
        public double ElapsedSeconds
        {
            get
            {
                // Neither time is set in this class. For example, a start of 10:00:00 and an end
                // of 10:00:30 give 30.0, while an EndRunTime left at its default gives a large
                // negative number.
                return (this.EndRunTime - this.StartRunTime).TotalSeconds;
            }
        }

        public PortalScriptResult(PortalScript script)
        {
            ProgramsData = new ProcessorProgReg();

            Devices = new List<PortalScriptDeviceResult>();

            foreach (var script_device in script.Devices)
            {
                var device_result = new PortalScriptDeviceResult(script_device);
                Devices.Add(device_result);
            }
        }

        public void Run(Action completedCallback)
        {
            Debug.ConsoleWithLog(1, "Running portal script");

            // Guards the caller's callback. Several devices can finish on different threads and
            // each may pass the All check, and a device can also signal more than once, but
            // Interlocked.Exchange lets only the first caller through.
            int completedCallbackRun = 0;
            Action deviceResponseCompletedCallback = () =>
            {
                Debug.ConsoleWithLog(1, "PortalScriptResult: Checking for completion.");

                // The All check runs before the exchange so the flag is set only once every device
                // is done. With an empty Devices list no device ever calls this, so
                // completedCallback never fires.
                if (Devices.All(d => d.Completed) && System.Threading.Interlocked.Exchange(ref completedCallbackRun, 1) == 0)
                {
                    Debug.ConsoleWithLog(1, "PortalScriptResult: ALL DEVICES COMPLETE");

                    completedCallback();
                }
            };

            // Devices are started on a Crestron thread-pool thread so Run returns at once. Devices
            // are started in list order, and a direct device's first step is started within this
            // loop.
            CrestronInvoke.BeginInvoke((o) =>
            {
                foreach (var device in this.Devices)
                {
                    device.Run(deviceResponseCompletedCallback);
                }
            });
        }
    }

    /// <summary>
    /// Runs one device's steps, connecting first when its control method needs it, and records
    /// per-step results under the device's key, uid and group.
    /// </summary>
    public class PortalScriptDeviceResult
    {
        /// <summary>
        /// Set by Run and invoked by CleanUpAndCallback, so Run must be called before any
        /// completion or failure path.
        /// </summary>
        private Action ParentCallback;

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        /// <summary>
        /// Steps run in the order of this dictionary's Values, indexed by NextStepResultIndex.
        /// </summary>
        [JsonProperty("steps")]
        public Dictionary<string, PortalScriptStepResult> Steps { get; private set; }

        [JsonIgnore]
        public bool Completed { get; private set; }

        /// <summary>
        /// Stays null for direct devices, and null is then what each step receives. It is set to
        /// null again after cleanup.
        /// </summary>
        [JsonIgnore]
        public IBasicCommunication Client { get; private set; }

        [JsonIgnore]
        public PortalScriptDevice ScriptDevice { get; private set; }

        /// <summary>
        /// Copies the device's identity and creates one step result per configured step, keeping
        /// the same step keys.
        /// </summary>
        public PortalScriptDeviceResult(PortalScriptDevice dev)
        {
            NextStepResultIndex = 0;

            ScriptDevice = dev;
            this.Key = dev.Key;
            this.Uid = dev.Uid;
            this.Group = dev.Group;

            this.Steps = new Dictionary<string, PortalScriptStepResult>();
            foreach (var step in dev.Steps)
            {
                this.Steps.Add(step.Key, new PortalScriptStepResult(dev, step.Value));
            }
        }

        private int NextStepResultIndex = 0;

        /// <summary>
        /// Main call to start running this device's commands
        /// </summary>
        /// <param name="deviceCompletedCallback"></param>
        public void Run(Action deviceCompletedCallback)
        {
            Debug.ConsoleWithLog(1, "PortalScriptDeviceResult.Run() for '{0}'", Key);
            this.ParentCallback = deviceCompletedCallback;

            // A missing control section or a method of None runs the steps straight away with no
            // connection.
            if (ScriptDevice.Control == null || ScriptDevice.Control.Method == eControlMethod.None)
            {
                Debug.ConsoleWithLog(1, "Running direct for device '{0}'", Key);
                RunStep();
            }
            else
            {
                switch (ScriptDevice.Control.Method)
                {
                    case eControlMethod.Com:
                        {
                            break;
                        }
                    case eControlMethod.IpId:
                        {
                            RunForIpId();
                            break;
                        }
                    case eControlMethod.SSH:
                        {
                            RunForSsh();
                            break;
                        }
                    case eControlMethod.Telnet:
                        {
                            break;
                        }
                    case eControlMethod.TCPIP:
                        {
                            RunForTcpIp();
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private void RunStep()
        {
            // An index at or past the step count does nothing, so no further callback is made from
            // here.
            if (NextStepResultIndex < Steps.Count)
            {
                // The Values are copied to a list so the step at the current index can be picked,
                // and StepCallback is passed as its completion callback.
                Steps.Values.ToList()[NextStepResultIndex].Run(this.Client, StepCallback);
            }
        }

        private void StepCallback()
        {
            // Completion is judged by every step's Completed flag, not by the index. After step 0
            // of 3 completes the index becomes 1; if the last callback arrives while an earlier
            // step is not Completed, the index passes Steps.Count and RunStep does nothing.
            if (Steps.All(s => s.Value.Completed == true))
            {
                Debug.ConsoleWithLog(1, "[{0}] is COMPLETE", Key);

                CleanUpAndCallback();
            }
            else
            {
                NextStepResultIndex++;
                RunStep();
            }
        }

        /// <summary>
        /// Reached when the fail timer fires, or at once when no IP ID entry is found. It writes
        /// the same message into both Error and Value of every step.
        /// </summary>
        private void ErrorAllStepsOnConnectionFail()
        {
            try
            {
                Debug.ConsoleWithLog(1, "[{0}] Connection fail. Marking all steps with error", ScriptDevice.Key);
                
                // The timer has already fired or was never created here, so it is dropped rather
                // than stopped, and the success paths then find it null.
                FailTimer = null;
                foreach (var step in Steps.Values)
                {
                    var msg = "Connection failure";
                    step.Response.Error = msg;
                    step.Response.Value = msg;
                }
            }
            catch (Exception ex)
            {
                Debug.ConsoleWithLog(0, "Error in running '{0}': \r{1}", ScriptDevice.Key, ex);
            }

            // Runs after the catch, so the parent is signalled even if marking the steps throws.
            CleanUpAndCallback();
        }

        /// <summary>
        /// Cleans up connection resources and calls deviceCompletedCallback to notify parent that this 
        /// device is done.
        /// </summary>
        private void CleanUpAndCallback()
        {
            Debug.ConsoleWithLog(1, "[{0}] cleaning up", ScriptDevice.Key);
            // Set before ParentCallback so the parent's All check counts this device as done.
            this.Completed = true;
            if (Client != null)
                this.Client.Disconnect();

            // The handler is detached after Disconnect; it ignores every status except connected,
            // so the disconnect event has no effect.
            if (Client is ISocketStatus)
                (Client as ISocketStatus).ConnectionChange -= statusClient_ConnectionChange;
            Client = null;
            ParentCallback();
        }

        private CommunicationGather Gather;
        private CTimer FailTimer;

        private void RunForIpId()
        {
            // The configured IP ID is parsed as hexadecimal, so "1A" becomes 26. Text that is not
            // valid hex, or above FFFF, makes Convert throw.
            ushort ipid = Convert.ToUInt16(ScriptDevice.Control.IpId, 16);
            // Need to get the IP address via the console, because virtual control appears to be a local device in the core
            var cr = new ConsoleWhoIpMapResult();
            // Looks for the console entry whose IP ID matches. If none matches, the device fails
            // immediately without waiting for a timer.
            var dev = cr.IpIdEntries.FirstOrDefault(e => e.IpId == ipid);
            if (dev == null)
            {
                ErrorAllStepsOnConnectionFail();
                return;
            }

            // Connects over TCP to port 41795 at the address found in the console map.
            Client = new GenericTcpIpClient(ScriptDevice.Key + "-portal", dev.Address, 41795, 2000);
            
            // The gather splits incoming text at EndOfLineString and raises LineReceived per line,
            // which is used here only to watch for the ready prompt.
            Gather = new CommunicationGather(Client, ScriptDevice.Control.EndOfLineString);
            Gather.LineReceived += this.Gather_LineReceived;

            if (Client is ISocketStatus)
            {
                Debug.ConsoleWithLog(1, "[{0}] Connecting to IP ID device", ScriptDevice.Key);
                (Client as ISocketStatus).ConnectionChange += this.statusClient_ConnectionChange;

                // The 15-second timer is created before Connect so a fast connection can still
                // stop it. If neither the connect handler nor a prompt match clears it, every step
                // is marked as a connection failure.
                FailTimer = new CTimer((o) => this.ErrorAllStepsOnConnectionFail(), 15000);
                this.Client.Connect();
            }
        }

        private void RunForTcpIp()
        {
            var control = ScriptDevice.Control;
            // Uses the address and port from TcpSshProperties; the rest of the flow matches
            // RunForIpId.
            Client = new GenericTcpIpClient(ScriptDevice.Key + "-portal", control.TcpSshProperties.Address, control.TcpSshProperties.Port, 2000);

            Gather = new CommunicationGather(Client, control.EndOfLineString);
            Gather.LineReceived += this.Gather_LineReceived;

            if (Client is ISocketStatus)
            {
                Debug.ConsoleWithLog(1, "[{0}] Connecting to TCP-IP", ScriptDevice.Key);
                (Client as ISocketStatus).ConnectionChange += this.statusClient_ConnectionChange;

                FailTimer = new CTimer((o) => this.ErrorAllStepsOnConnectionFail(), 15000);
                this.Client.Connect();
            }
        }

        private void RunForSsh()
        {
            var control = ScriptDevice.Control;
            // Same flow as RunForTcpIp, but over SSH with the configured username and password.
            Client = new GenericSshClient(ScriptDevice.Key + "-portal", control.TcpSshProperties.Address, control.TcpSshProperties.Port,
                control.TcpSshProperties.Username, control.TcpSshProperties.Password);

            Gather = new CommunicationGather(Client, control.EndOfLineString);
            Gather.LineReceived += this.Gather_LineReceived;

            if (Client is ISocketStatus)
            {
                Debug.ConsoleWithLog(1, "[{0}] Connecting to SSH", ScriptDevice.Key);
                (Client as ISocketStatus).ConnectionChange += this.statusClient_ConnectionChange;

                FailTimer = new CTimer((o) => this.ErrorAllStepsOnConnectionFail(), 15000);
                this.Client.Connect();
            }
        }

        /// <summary>
        /// Reacts only to the connected status. With no ready pattern it stops the timer and starts
        /// the steps after a one-second pause. Otherwise it sends one end-of-line string to provoke
        /// the prompt and leaves the timer running until Gather_LineReceived matches.
        /// </summary>
        void statusClient_ConnectionChange(object sender, GenericSocketStatusChageEventArgs e)
        {
            if (e.Client.ClientStatus == Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                Debug.ConsoleWithLog(1, "[{0}] Connected", ScriptDevice.Key);

                if (String.IsNullOrEmpty(ScriptDevice.Control.DeviceReadyResponsePattern))
                {
                    if (FailTimer != null)
                        FailTimer.Stop();
                    FailTimer = null;

                    Debug.ConsoleWithLog(1, "[{0}] No prompt needed, running all steps", ScriptDevice.Key);
                    // Prompt watching ends before the steps take over the client.
                    Gather.Stop();
                    CrestronEnvironment.Sleep(1000);
                    RunStep();
                }
                else
                    this.Client.SendText(ScriptDevice.Control.EndOfLineString);
            }
        }

        /// <summary>
        /// Each received line is tested with Regex.Match, which matches anywhere in the line, so a
        /// pattern of "&gt;" matches "Device&gt;". On a match the timer is cleared, the gather
        /// stopped and the first step started.
        /// </summary>
        void Gather_LineReceived(object sender, GenericCommMethodReceiveTextArgs e)
        {
            var line = e.Text;

            Debug.ConsoleWithLog(1, "[{0}] DeviceResult received: '{1}'", ScriptDevice.Key, line);
            var pattern = ScriptDevice.Control.DeviceReadyResponsePattern;

            // A null line or pattern is only logged. The fail timer keeps running, so the device
            // may still end through a connection failure.
            if (line == null || pattern == null)
            {
                Debug.Console(1, "Incoming text '{0}' or comparison pattern '{1}' cannot be null. Ignoring\r  ****NOTE: This may indicate problems with the compliance script",
                    line, pattern);
            }
            else
            {
                var match = Regex.Match(line, pattern);
                if (match.Success)
                {
                    if (FailTimer != null)
                        FailTimer.Stop();
                    FailTimer = null;
                    Debug.ConsoleWithLog(1, "[{0}] prompt received.  Running", ScriptDevice.Key);
                    Gather.Stop();

                    RunStep();
                }
            }
        }
    }

    /// <summary>
    /// JSON list of files, each with a source URL, a destination path and optional handling flags.
    /// </summary>
    public class FileManifest
    {
        [JsonProperty("files")]
        public List<FileManifestItem> Files { get; set; }
    }

    public class FileManifestItem
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("destinationPath")]
        public string DestinationPath { get; set; }

        [JsonProperty("atomic")]
        public bool Atomic { get; set; }

        [JsonProperty("postCopyCommand")]
        public string PostCopyCommand { get; set; }

        [JsonProperty("runAtEnd")]
        public bool RunAtEnd { get; set; }
    }

    /// <summary>
    /// Only AccessToken has an explicit JSON name; the other properties rely on Newtonsoft's
    /// default name matching, which is case-insensitive when deserializing.
    /// </summary>
    public class AccessTokenRepsonse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
    }
}
