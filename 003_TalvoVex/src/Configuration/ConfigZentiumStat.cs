/*
 * Describes one stat entry inside a ZentiumBus: an index, a 16-bit address, a scale string and a
 * Mode value, each stored and returned unchanged.
 */
using System;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class ConfigZentiumStat
    {
        private uint _index;
        private UInt16 _address;
        private string _scale;
        private Mode _mode;

        public ConfigZentiumStat()
        {
        }

        public uint index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// UInt16 limits the address to the range 0 through 65535, and the setter applies no
        /// further check.
        /// </summary>
        public UInt16 address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public Mode mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
    }
}
