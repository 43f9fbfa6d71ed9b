using System.Collections.Generic;
using Newtonsoft.Json;

namespace PepperDash.Core.PortalSync
{
    public class SPlusPepperDashPortalSyncClient: PepperDashPortalSyncClient
    {
        /// <summary>
        /// Gets or sets the test mode flag for S+
        /// </summary>
        public ushort UTestMode
        {
            get => TestMode ? (ushort)1 : (ushort)0;
            set => TestMode = value == 1;
        }

        /// <summary>
        /// Initializes a new instance of the SPlusPepperDashPortalSyncClient class
        /// </summary>
        public SPlusPepperDashPortalSyncClient()
        {
        }
    }

    public class PortalScript
    {
        private List<PortalScriptDevice> _Devices;

        [JsonProperty("devices")]
        public List<PortalScriptDevice> Devices { get => _Devices; set => _Devices = value; }

        private int _RefreshMinutes;

        [JsonProperty("refresh_minutes")]
        public int RefreshMinutes { get => _RefreshMinutes; set => _RefreshMinutes = value; }

    }
}
