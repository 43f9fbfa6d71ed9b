/*
 * Holds one zone entry of a CoolMasterHub: a numeric index plus uid, scale and name strings, each
 * kept exactly as assigned.
 */
namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class CoolMasterZone
    {
        private uint _index;
        private string _uid;
        private string _scale;
        private string _name;

        /// <summary>
        /// Nothing is initialised here, so index reads 0 and every string reads null until it is
        /// set.
        /// </summary>
        public CoolMasterZone()
        {
        }

        public uint index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
