/*
 * Builds a DELAY request from the int set through SetDelay, written as a bare number before the
 * serialized zoneNames from CommandBase; for example, 30 gives {"DELAY": [30,<zone names JSON>]}.
 * The reply's ParseJsonValue result goes into the string Delay, and the int is left unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class SetDelayCommand : CommandBase
    {
        public string Delay;
        private int m_delayLevel;

        public SetDelayCommand()
        {
        }

        public int GetDelay()
        {
            return m_delayLevel;
        }

        public void SetDelay(int value)
        {
            m_delayLevel = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"DELAY\": [" + GetDelay() + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            Delay = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdSetDelay";
        }
    }
}
