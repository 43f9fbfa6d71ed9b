/*
 * Holds shared definitions: a numbered set of poll event kinds, and a translation from a plain
 * integer baud rate to the serial port baud-rate enum that falls back to 9600 when the rate is not
 * supported.
 */
using Crestron.SimplSharp;
using static Crestron.SimplSharpPro.ComPort;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    public static class Helper
    {
        /// <summary>
        /// Each member is given its number explicitly, from 0 to 7, so casts between int and this
        /// enum stay stable even if members are reordered.
        /// </summary>
        public enum PollEvent
        {
            SetPoint = 0,
            CurrentTemp = 1,
            OperatingMode = 2,
            FanMode = 3,
            FanSpeed = 4,
            Demand = 5,
            DemandHeating = 6,
            DemandCooling = 7
        }

        /// <summary>
        /// Only exact matches map. For example, 19200 returns ComspecBaud19200, while 56000 matches
        /// no case and falls to the default.
        /// </summary>
        public static eComBaudRates ResolveBaud(uint baud)
        {
            switch (baud)
            {
                case 300: return eComBaudRates.ComspecBaud300;
                case 600: return eComBaudRates.ComspecBaud600;
                case 1200: return eComBaudRates.ComspecBaud1200;
                case 1800: return eComBaudRates.ComspecBaud1800;
                case 2400: return eComBaudRates.ComspecBaud2400;
                case 3600: return eComBaudRates.ComspecBaud3600;
                case 4800: return eComBaudRates.ComspecBaud4800;
                case 7200: return eComBaudRates.ComspecBaud7200;
                case 9600: return eComBaudRates.ComspecBaud9600;
                case 14400: return eComBaudRates.ComspecBaud14400;
                case 19200: return eComBaudRates.ComspecBaud19200;
                case 28800: return eComBaudRates.ComspecBaud28800;
                case 57600: return eComBaudRates.ComspecBaud57600;
                case 38400: return eComBaudRates.ComspecBaud38400;
                case 115200: return eComBaudRates.ComspecBaud115200;
                // An unlisted rate never throws; it is logged as an error and 9600 is returned
                // instead.
                default:
                    ErrorLog.Error("Baud rate error! '{0}' isn't valid - defaulting to 9600", baud);
                    return eComBaudRates.ComspecBaud9600;
            }
        }
    }
}
