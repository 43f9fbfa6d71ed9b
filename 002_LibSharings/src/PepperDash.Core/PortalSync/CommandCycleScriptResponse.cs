using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Sends a string to the device and captures a value from each of the lines it answers with
    /// </summary>
    public class CommandCycleScriptResponse : PortalScriptResponse
    {
        private readonly PortalScriptDevice Device;

        [JsonIgnore]
        public CommandCycleParameters Parameters { get; set; }

        public CommandCycleScriptResponse(PortalScriptDevice dev, PortalScriptStep step)
        {
            Device = dev;
            if (step.Parameters != null)
                Parameters = JsonConvert.DeserializeObject<CommandCycleParameters>(step.Parameters.ToString());
        }

        public override void Run(IBasicCommunication client, Action completedCallback)
        {
            var lines = Parameters.LineAtATime;
            var captures = new string[lines.MatchLines.Count];
            var gather = new CommunicationGather(client, Device.Control.EndOfLineString);
            CTimer timeout = null;
            // Becomes 1 on the first finish, so the timeout and a final matching line cannot both
            // report.
            int finished = 0;

            Action<bool> finish = matched =>
            {
                if (Interlocked.Exchange(ref finished, 1) == 1)
                    return;
                gather.Stop();
                if (timeout != null)
                    timeout.Stop();
                if (matched)
                {
                    // Captures fill the placeholders by index. "{0}/{1}" with captures "A" and "B"
                    // gives "A/B".
                    Value = string.Format(lines.ResponseFormatString, captures);
                    Success = true;
                }
                else
                {
                    Error = string.Format("No response to '{0}' matched", Parameters.StringToSend.Trim());
                }
                completedCallback();
            };

            gather.LineReceived += (sender, args) =>
            {
                string line = args.Text.Trim('\r', '\n');
                for (int i = 0; i < captures.Length; i++)
                {
                    // Each pattern must put the wanted text in group 1. Every line is tested
                    // against every pattern.
                    Match m = Regex.Match(line, lines.MatchLines[i].MatchAndCapture);
                    // A capture keeps the first line that matched it. Later matches of the same
                    // pattern are ignored.
                    if (captures[i] == null && m.Success)
                        captures[i] = m.Groups[1].Value;
                }
                if (captures.All(c => c != null))
                    finish(true);
            };

            // Gives up after 10 seconds and reports an error instead of a value.
            timeout = new CTimer(o => finish(false), 10000);
            // The handler and timer are in place before sending, so a fast reply is not missed.
            client.SendText(Parameters.StringToSend);
        }
    }
}
