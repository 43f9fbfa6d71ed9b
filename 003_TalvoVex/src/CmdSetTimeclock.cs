/*
 * Builds a SET_TIMECLOCK request whose array holds the string set through SetTimeclock, passed
 * through JsonConvert so it arrives quoted and escaped (null is written as null), then the
 * serialized zoneNames from CommandBase. The reply's ParseJsonValue result lands in the public
 * Timeclock field, not in the private value that is sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class SetTimeclockCommand : CommandBase
    {
        public string Timeclock;
        private string _Timeclock;

        public SetTimeclockCommand()
        {
        }

        public string GetTimeclock()
        {
            return _Timeclock;
        }

        public void SetTimeclock(string value)
        {
            _Timeclock = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"SET_TIMECLOCK\": [" + JsonConvert.SerializeObject(GetTimeclock()) + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            Timeclock = base.ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdSetTimeclock";
        }
    }
}
