using System;
using System.Collections.Generic;
using System.Linq;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Parameters for a command cycle operation
    /// </summary>
    public class CommandCycleParameters
    {
        private string stringToSend;
        private string type;
        /// <summary>
        /// Stays null unless it is assigned or present in the JSON, so check it before reading the
        /// line settings.
        /// </summary>
        private CommandCycleTypeLineAtATime lineAtATime;

        /// <summary>
        /// The string to send
        /// </summary>
        [Newtonsoft.Json.JsonProperty("stringToSend")]
        public string StringToSend
        {
            get { return stringToSend; }
            set { stringToSend = value; }
        }

        /// <summary>
        /// The type of command cycle operation. Only valid value currently is lineAtATime
        /// </summary>
        [Newtonsoft.Json.JsonProperty("type")]
        public string Type
        {
            // Type is stored as given, without being checked against the lineAtATime value.
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// The information to be used when using a type of lineAtATime
        /// </summary>
        [Newtonsoft.Json.JsonProperty("lineAtATime")]
        public CommandCycleTypeLineAtATime LineAtATime
        {
            get { return lineAtATime; }
            set { lineAtATime = value; }
        }

    }

    /// <summary>
    /// Settings for a lineAtATime command cycle
    /// </summary>
    public class CommandCycleTypeLineAtATime
    {
        /// <summary>
        /// Used to format an value from a response from the opration of a line
        /// </summary>
        [Newtonsoft.Json.JsonProperty("responseFormatString")]
        public string ResponseFormatString { get; set; }

        /// <summary>
        /// The lines to match against the response
        /// </summary>
        [Newtonsoft.Json.JsonProperty("matchLines")]
        public List<CommandCycleLine> MatchLines { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandCycleTypeLineAtATime()
        {
            // Starting with an empty list means a JSON document without "matchLines" leaves the
            // list empty rather than null.
            MatchLines = new List<CommandCycleLine>();
        }
    }

    /// <summary>
    /// A single line to match in a command cycle response
    /// </summary>
    public class CommandCycleLine
    {
        /// <summary>
        /// The pattern used to match and capture a value from a line
        /// </summary>
        [Newtonsoft.Json.JsonProperty("matchAndCapture")]
        public string MatchAndCapture { get; set; }
    }
}
