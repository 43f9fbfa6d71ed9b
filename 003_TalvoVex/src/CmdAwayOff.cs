/*
 * Away-off command: its payload puts the zone names under a single AWAY_OFF key as a JSON array,
 * e.g. {"AWAY_OFF": ["Hall"]}, and incoming JSON is reduced to its last value.
 */
using Newtonsoft.Json;
using Crestron.SimplSharp;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    //{"AWAY_OFF": ["string ..."]}
    internal sealed class AwayOffCommand : CommandBase 
    {
        public string payload;
        public AwayOffCommand() { }
        public override string GetJsonPayload() { return "{\"AWAY_OFF\": " + JsonConvert.SerializeObject(zoneNames) + "}"; }
        public override void SetJsonPayload(string data) { payload = this.ParseJsonValue(data); }
        public override string ToString() { return "CmdAwayOff"; }
    }
}
