/*
 * Builds a TEMP_LOG request whose value is the serialized zoneNames from CommandBase, with no
 * array around it. SetJsonPayload changes no fields, so the reply has no effect here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class TempLogCommand : CommandBase
    {
        public string Error;

        public TempLogCommand()
        {
        }

        public override string GetJsonPayload()
        {
            return "{\"TEMP_LOG\": " + JsonConvert.SerializeObject(zoneNames) + "}";
        }

        public override void SetJsonPayload(string rxResult)
        {
        }

        public override string ToString()
        {
            return "CmdTempLog";
        }
    }
}
