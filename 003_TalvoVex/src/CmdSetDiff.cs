/*
 * Builds a SET_DIFF request from the int set through SetDiff, written as a bare number ahead of
 * the serialized zoneNames from CommandBase, as in {"SET_DIFF": [2,<zone names JSON>]}. The
 * reply's ParseJsonValue result is kept as a string in Diff, and the int stays as set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class SetDiffCommand : CommandBase
    {
        public string Diff;
        private int m_DiffLevel;

        public SetDiffCommand()
        {
        }

        public int GetDiff()
        {
            return m_DiffLevel;
        }

        public void SetDiff(int value)
        {
            m_DiffLevel = value;
        }

        public override string GetJsonPayload()
        {
            return "{\"SET_DIFF\": [" + GetDiff() + "," + JsonConvert.SerializeObject(zoneNames) + "]}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            Diff = ParseJsonValue(rxResult);
        }

        public override string ToString()
        {
            return "CmdSetDiff";
        }
    }
}
