/*
 * Describes one HeatmiserHub by its address string and its list of HeatmiserStat entries. Unlike
 * CoolMasterHub it has no port field, and the empty constructor leaves stats null.
 */
using System.Collections.Generic;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class HeatmiserHub
    {
        private string _ipAddress;
        private List<HeatmiserStat> _stats;

        public HeatmiserHub()
        {

        }

        public string ipAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public List<HeatmiserStat> stats
        {
            get { return _stats; }
            set { _stats = value; }
        }
    }

}
