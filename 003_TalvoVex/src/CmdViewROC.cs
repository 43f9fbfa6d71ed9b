/*
 * Builds a VIEW_ROC request whose value is the serialized zoneNames from CommandBase, with no
 * array around it. SetJsonPayload changes no fields, so the reply has no effect here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class ViewRocCommand : CommandBase
    {
        public string Error;

        public ViewRocCommand()
        {
        }

        public override string GetJsonPayload()
        {
            return "{\"VIEW_ROC\": " + JsonConvert.SerializeObject(zoneNames) + "}";
        }

        public override void SetJsonPayload(string rxResult)
        {
        }

        public override string ToString()
        {
            return "CmdViewROC";
        }
    }
}
