/*
 * Builds a SET_COMFORT_LEVELS request. Its array holds the comfort string set through
 * SetComfortLevels, JSON-serialized so it is quoted and escaped, followed by the serialized
 * zoneNames from CommandBase. The reply's ParseJsonValue result is stored in the public
 * ComfortLevels field, separate from the private value that is sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class SetComfortCommand : CommandBase
    {
        public string ComfortLevels;
        private string _ComfortLevels;

        public SetComfortCommand()
        {
        }

        public string GetComfortLevels()
        {
            return _ComfortLevels;
        }

        public void SetComfortLevels(string value)
        {
            _ComfortLevels = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"SET_COMFORT_LEVELS\": [" + JsonConvert.SerializeObject(GetComfortLevels()) + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            ComfortLevels = base.ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdSetComfort";
        }
    }
}
