/*
 * Holds the mode and fan-speed vocabulary shared by the CoolMaster code and the rest of the
 * bridge, plus two helpers that convert fan speed to and from a 0 to 4 number scale.
 */
using Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    public static class GenericState
    {
        public enum OpMode
        {
            /// <summary>
            /// Returned by CoolMasterOpModeToGeneric for mode values it does not recognise.
            /// </summary>
            Undefined = 99,
            Off = 0,
            Heat = 1,
            Cool = 2,
            Auto = 3
        }
        /// <summary>
        /// These values are used as character codes, because CmZoneFanSpeed casts them to char when
        /// building the fspeed command; changing a number changes the text sent.
        /// </summary>
        public enum FanSpeed
        {
            Off =  118,
            Low =  108,
            Medium = 109,
            High = 104,
            Auto = 97
        }

        /// <summary>
        /// Maps to 0 Off, 1 Low, 2 Medium, 3 High and 4 Auto; CHToFanSpeed is its inverse, so all
        /// five values round-trip.
        /// </summary>
        public static uint FanSpeedToCH(GenericState.FanSpeed fsp)
        {
            switch (fsp)
            {

                case GenericState.FanSpeed.Auto:
                {
                    return 4;
                }
                case GenericState.FanSpeed.High:
                {
                    return 3;
                }
                case GenericState.FanSpeed.Medium:
                {
                    return 2;
                }
                case GenericState.FanSpeed.Low:
                {
                    return 1;
                }
                case GenericState.FanSpeed.Off:
                {
                    return 0;
                }
                default:
                {
                    return 0;
                }
            }
        }

        public static GenericState.FanSpeed CHToFanSpeed(uint fsp)
        {
            {
                switch (fsp)
                {

                    case 4:
                    {
                        return GenericState.FanSpeed.Auto;
                    }
                    case 3:
                    {
                        return GenericState.FanSpeed.High;
                    }
                    case 2:
                    {
                        return GenericState.FanSpeed.Medium;
                    }
                    case 1:
                    {
                        return GenericState.FanSpeed.Low;
                    }
                    case 0:
                    {
                        return GenericState.FanSpeed.Off;
                    }
                    // Numbers above 4 fall back to Off rather than failing.
                    default:
                    {
                        return GenericState.FanSpeed.Off;
                    }
                }
            }
        }
    }
}
