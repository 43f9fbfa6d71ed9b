/*
 * Holds the bridge's top-level settings: a string key, four unsigned numbers and three lists of
 * hubs or buses, each of which nests its own per-stat or per-zone entries. Every property reads or
 * writes its backing field directly, with no check on range, null or duplicates.
 */
using System.Collections.Generic;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class BridgeConfig
    {
        private string _licenceKey;
        private uint _idOverride;
        private uint _portOverride;
        private uint _baseId;
        private uint _spanId;
        private List<HeatmiserHub> _hmHubs;
        private List<CoolMasterHub> _cmHubs;
        private List<ZentiumBus> _zenBuses;

        /// <summary>
        /// The constructor sets nothing, so the three lists stay null and the numbers stay 0 until
        /// they are assigned. Code that loops over hmHubs, cmHubs or zenBuses must allow for a null
        /// list.
        /// </summary>
        public BridgeConfig()
        {

        }

        public string licenceKey
        {
            get { return _licenceKey; }
            set { _licenceKey = value; }
        }

        public uint idOverride
        {
            get { return _idOverride; }
            set { _idOverride = value; }
        }

        public uint portOverride
        {
            get { return _portOverride; }
            set { _portOverride = value; }
        }

        public uint baseId
        {
            get { return _baseId; }
            set { _baseId = value; }
        }

        public uint spanId
        {
            get { return _spanId; }
            set { _spanId = value; }
        }

        public List<HeatmiserHub> hmHubs
        {
            get { return _hmHubs; }
            set { _hmHubs = value; }
        }

        public List<CoolMasterHub> cmHubs
        {
            get { return _cmHubs; }
            set { _cmHubs = value; }
        }

        public List<ZentiumBus> zenBuses
        {
            get { return _zenBuses; }
            set { _zenBuses = value; }
        }
    }
}
