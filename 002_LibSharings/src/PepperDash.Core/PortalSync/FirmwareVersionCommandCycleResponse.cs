/*
 * Builds a command-cycle response that sends "ver" plus a carriage return and reads the reply one
 * line at a time, keeping the single captured group as the result.
 */
using PepperDash.Core.PortalSync;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Regexes to process firmware version response
    /// </summary>
    public class FirmwareVersionCommandCycleResponse : CommandCycleScriptResponse
    {
        public FirmwareVersionCommandCycleResponse(PortalScriptDevice dev, PortalScriptStep step) : base(dev, step)
        {
            var cc = new CommandCycleParameters();
            cc.StringToSend = "ver\r";

            cc.LineAtATime = new CommandCycleTypeLineAtATime();
            // The pattern captures everything between '#' and the closing bracket after "[v" and
            // any digits and dots, so a line containing "[v1.2.3#ABC]" yields "ABC".
            cc.LineAtATime.MatchLines = new System.Collections.Generic.List<CommandCycleLine>
            {
                new CommandCycleLine() {MatchAndCapture = @".*\[v[0-9\.]*#(.*)\].*"}
            };

            cc.LineAtATime.ResponseFormatString = "{0}";
            Parameters = cc;
        }
    }


}
