/*
 * Describes one bus by its COM port number and baud rate, plus the list of ConfigZentiumStat
 * entries on it. The empty constructor leaves comPort and baud at 0 and stats null.
 */
using System;
using System.Collections.Generic;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class ZentiumBus
    {
        private UInt16 _comPort;
        private uint _baud;
        private List<ConfigZentiumStat> _stats;

        public ZentiumBus()
        {
        }

        public UInt16 comPort
        {
            get { return _comPort; }
            set { _comPort = value; }
        }

        public uint baud
        {
            get { return _baud; }
            set { _baud = value; }
        }

        public List<ConfigZentiumStat> stats
        {
            get { return _stats; }
            set { _stats = value; }
        }
    }

}
