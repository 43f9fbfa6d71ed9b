/*
 * Describes one CoolMasterHub by an address string and a 16-bit port, plus its list of
 * CoolMasterZone entries. The empty constructor leaves the zones list null and the port at 0 until
 * they are set.
 */
using System;
using System.Collections.Generic;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
    public class CoolMasterHub
    {
        private string _ipAddress;
        private UInt16 _port;
        private List<CoolMasterZone> _zones;

        public CoolMasterHub()
        {

        }

        public string ipAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public UInt16 port
        {
            get { return _port; }
            set { _port = value; }
        }

        public List<CoolMasterZone> zones
        {
            get { return _zones; }
            set { _zones = value; }
        }
    }

}
