using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PepperDash.Core;

namespace PepperDash.Essentials.Core
{
    /// <summary>
    /// How a device is reached
    /// </summary>
    public enum eControlMethod
    {
        None, Com, IpId, SSH, Telnet, TCPIP
    }

    /// <summary>
    /// The control properties of a device in a config
    /// </summary>
    public class ControlPropertiesConfig
    {
        [JsonProperty("method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public eControlMethod Method { get; set; }

        [JsonProperty("ipid")]
        public string IpId { get; set; }

        [JsonProperty("endOfLineString")]
        public string EndOfLineString { get; set; }

        [JsonProperty("deviceReadyResponsePattern")]
        public string DeviceReadyResponsePattern { get; set; }

        [JsonProperty("tcpSshProperties")]
        public TcpSshPropertiesConfig TcpSshProperties { get; set; }
    }
}
