/*
 * Builds a USER_LIMIT request from the int set through SetUserLimit, written as a bare number
 * before the serialized zoneNames from CommandBase, as in {"USER_LIMIT": [3,<zone names JSON>]}.
 * The reply's ParseJsonValue result is stored in the string UserLimit, and the int stays as set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class UserLimitCommand : CommandBase
    {
        public string UserLimit;
        private int m_TempLimit;

        public UserLimitCommand()
        {
        }

        public int GetUserLimit()
        {
            return m_TempLimit;
        }

        public void SetUserLimit(int value)
        {
            m_TempLimit = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"USER_LIMIT\": [" + GetUserLimit() + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            UserLimit = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdUserLimit";
        }
    }
}
