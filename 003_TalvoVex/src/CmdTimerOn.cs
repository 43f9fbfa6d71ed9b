/*
 * Sends TIMER_ON with the serialized zoneNames from CommandBase as its bare value, with no array
 * around it. The string that ParseJsonValue returns for the reply is stored in Result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class TimerOnCommand : CommandBase
    {
        public string Result;

        public TimerOnCommand()
        {
        }

        public override string GetJsonPayload()
        {
            return "{\"TIMER_ON\": " + JsonConvert.SerializeObject(zoneNames) + "}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            Result = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdTimerOn";
        }
    }
}
