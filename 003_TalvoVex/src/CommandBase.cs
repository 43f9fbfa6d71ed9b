/*
 * Base for hub commands. Each command holds its target zone names, builds its outgoing JSON in
 * GetJsonPayload and takes incoming JSON in SetJsonPayload, and ParseJsonValue extracts one string
 * from a JSON object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    internal abstract class CommandBase
    {
        public string[] zoneNames;

        public abstract string GetJsonPayload();
        public abstract void SetJsonPayload(string data);

        protected CommandBase() { }

        // Returns the value of the last property of a JSON object
        public string ParseJsonValue(string data)
        {
            // Every property overwrites result, so only the last top-level value survives, e.g.
            // {"A":"x","B":"y"} gives "y". An object with no properties leaves the initial empty
            // result, and a parse error comes back as text starting "Parse Fail - " instead of
            // being thrown.
            string result = "";
            JObject json = new JObject();
            try
            {
                json = JObject.Parse(data);
                foreach (KeyValuePair<string, JToken> property in json)
                {
                    JToken token = property.Value;
                    result = token.Value<string>();
                }
            }
            catch (Exception e)
            {
                result = "Parse Fail - " + e.Message;
            }
            return result;
        }

        public override string ToString() { return "CmdBase [You should never see this!]"; }
    }
}
