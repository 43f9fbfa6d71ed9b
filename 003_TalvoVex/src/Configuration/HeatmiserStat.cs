/*
 * Holds one stat entry of a HeatmiserHub: an index with scale and name strings, stored without any
 * checks.
 */
namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class HeatmiserStat
    {
        private uint _index;
        private string _scale;
        private string _name;

        /// <summary>
        /// The empty constructor leaves index at 0 and leaves scale and name null until they are
        /// assigned.
        /// </summary>
        public HeatmiserStat()
        {

        }

        public uint index
        {
            get { return _index; }
            set { _index = value; }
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
