/*
 * Builds a SET_TEMP request from the int set through SetTemp, written as a bare number before the
 * serialized zoneNames from CommandBase, as in {"SET_TEMP": [21,<zone names JSON>]}. The reply's
 * ParseJsonValue result is stored in the string Temp, and the int is not touched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class SetTempCommand : CommandBase
    {
        public string Temp;
        int _temperature;

        public SetTempCommand()
        {
        }

        public int GetTemp()
        {
            return _temperature;
        }

        public void SetTemp(int value)
        {
            _temperature = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"SET_TEMP\": [" + GetTemp() + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            Temp = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdSetTemp";
        }
    }
}
