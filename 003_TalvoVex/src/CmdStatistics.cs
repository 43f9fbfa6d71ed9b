/*
 * Requests house temperature records and pushes the six highest and lowest values from the reply's
 * houserecords object into the HubController given to the constructor. Each value is multiplied by
 * 10 and cast to ushort, so 21.57 becomes 215.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    sealed class StatisticsCommand : CommandBase
    {
        public string ParseError;
        private HubController _neo;

        public StatisticsCommand(HubController hmNeo)
        {
            _neo = hmNeo;
        }

        public override string GetJsonPayload()
        {
            return "{\"STATISTICS\":0}";
        }

        public override void SetJsonPayload(string rxResult)
        {
            JObject stats = new JObject();
            try
            {
                stats = JObject.Parse(rxResult);

                // The cast truncates toward zero and throws for results below 0 or above 65535, as
                // does a missing key; either one stops parsing at that line, and the setters
                // already called keep their new values.
                _neo.SetHighestMonthTemp((ushort)(stats["houserecords"]["highestmonthtemp"].Value<decimal>() * 10));
                _neo.SetHighestWeekTemp((ushort)(stats["houserecords"]["highestweektemp"].Value<decimal>() * 10));
                _neo.SetHighestYearTemp((ushort)(stats["houserecords"]["highestyeartemp"].Value<decimal>() * 10));
                _neo.SetLowestMonthTemp((ushort)(stats["houserecords"]["lowestmonthtemp"].Value<decimal>() * 10));
                _neo.SetLowestWeekTemp((ushort)(stats["houserecords"]["lowestweektemp"].Value<decimal>() * 10));
                _neo.SetLowestYearTemp((ushort)(stats["houserecords"]["lowestyeartemp"].Value<decimal>() * 10));
            }
            catch (Exception e)
            {
                // ParseError is written only here, on failure; a later successful parse does not
                // clear it.
                ParseError = "HeatmiserNeo_CmdStatistics Parse Fail: " + e.Message;
            }
        }

        public override string ToString()
        {
            return "CmdStatistics";
        }
    }
}
