/*
 * Carries one partial zone state change to a ZoneUpdateDelegate subscriber, in GenericState terms.
 * Every field is nullable, and null means the value was not part of this update;
 * ZentiumStat.Update, for instance, fills only the fields its own feedback carried.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    public class ZoneUpdateInfo
    {
        /// <summary>
        /// ZentiumStat.Update never assigns Uid, so it stays null in the updates it sends.
        /// </summary>
        string uid;
        bool? isOn;
        double? currentTemp;
        double? setPoint;
        GenericState.OpMode? opMode;
        /// <summary>
        /// This also encodes the fan mode: in ZentiumStat's conversion, Off and Auto stand for the
        /// Zentium fan modes of the same name.
        /// </summary>
        GenericState.FanSpeed? fanSpeed;
        /// <summary>
        /// A single flag; ZentiumStat sets it true when either its heating or cooling demand flag
        /// is true.
        /// </summary>
        bool? demand;

        public ZoneUpdateInfo()
        {
        }

        public string Uid
        {
            get
            {
                return uid;
            }
            set
            {
                uid = value;
            }
        }

        public bool? IsOn
        {
            get
            {
                return isOn;
            }
            set
            {
                isOn = value;
            }
        }

        public double? CurrentTemp
        {
            get
            {
                return currentTemp;
            }
            set
            {
                currentTemp = value;
            }
        }

        public double? SetPoint
        {
            get
            {
                return setPoint;
            }
            set
            {
                setPoint = value;
            }
        }

        public GenericState.OpMode? OpMode
        {
            get
            {
                return opMode;
            }
            set
            {
                opMode = value;
            }
        }

        public GenericState.FanSpeed? FanSpeed
        {
            get
            {
                return fanSpeed;
            }
            set
            {
                fanSpeed = value;
            }
        }

        public bool? Demand
        {
            get
            {
                return demand;
            }
            set
            {
                demand = value;
            }
        }
    }
}
