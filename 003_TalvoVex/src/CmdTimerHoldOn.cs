/*
 * Builds a TIMER_HOLD_ON request from the int set through SetTimerHoldOn, written as a bare number
 * ahead of the serialized zoneNames from CommandBase, as in {"TIMER_HOLD_ON": [60,<zone names
 * JSON>]}. The reply's ParseJsonValue result is kept in the string TimerHoldOn, apart from the
 * int.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class TimerHoldOnCommand : CommandBase
    {
        public string TimerHoldOn;
        private int m_Minutes;

        public TimerHoldOnCommand()
        {
        }

        public int GetTimerHoldOn()
        {
            return m_Minutes;
        }

        public void SetTimerHoldOn(int value)
        {
            m_Minutes = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"TIMER_HOLD_ON\": [" + GetTimerHoldOn() + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            TimerHoldOn = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdTimerHoldOn";
        }
    }
}
