/*
 * Builds a TIMER_HOLD_OFF request from the int set through SetTimerHoldOff, written as a bare
 * number before the serialized zoneNames from CommandBase, as in {"TIMER_HOLD_OFF": [60,<zone
 * names JSON>]}. The reply's ParseJsonValue result is stored in the string TimerHoldOff, apart
 * from the int.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class TimerHoldOffCommand : CommandBase
    {
        public string TimerHoldOff;
        private int _Minutes;

        public TimerHoldOffCommand()
        {
        }

        public int GetTimerHoldOff()
        {
            return _Minutes;
        }

        public void SetTimerHoldOff(int value)
        {
            _Minutes = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"TIMER_HOLD_OFF\": [" + GetTimerHoldOff() + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            TimerHoldOff = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdTimerHoldOff";
        }
    }
}
