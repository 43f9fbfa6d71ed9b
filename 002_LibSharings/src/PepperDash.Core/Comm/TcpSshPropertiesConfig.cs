using Newtonsoft.Json;

namespace PepperDash.Core
{
    /// <summary>
    /// Address and login of a TCP/IP or SSH device
    /// </summary>
    public class TcpSshPropertiesConfig
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
