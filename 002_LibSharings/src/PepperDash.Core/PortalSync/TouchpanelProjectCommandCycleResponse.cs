/*
 * Builds a command-cycle response that sends "projectinfo" plus a carriage return, captures the
 * text after "VTZ=" and after "Date=" from reply lines, and formats them with "{0}-{1}". Lines
 * "VTZ=Lobby" and "Date=X" would give "Lobby-X".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PepperDash.Core.PortalSync;
using PepperDash.Essentials.Core;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Regexes to process srl response
    /// </summary>
    public class TouchpanelProjectCommandCycleResponse : CommandCycleScriptResponse
    {
        public TouchpanelProjectCommandCycleResponse(PortalScriptDevice dev, PortalScriptStep step) : base(dev, step)
        {
            var cc = new CommandCycleParameters();
            cc.StringToSend = "projectinfo\r";

            var lineAtATime = new CommandCycleTypeLineAtATime();
            lineAtATime.MatchLines.Add(new CommandCycleLine() { MatchAndCapture = "VTZ=(.*)" });
            lineAtATime.MatchLines.Add(new CommandCycleLine() { MatchAndCapture = "Date=(.*)" });

            cc.LineAtATime = lineAtATime;
            cc.LineAtATime.ResponseFormatString = "{0}-{1}";

            Parameters = cc;
        }

    }
}
