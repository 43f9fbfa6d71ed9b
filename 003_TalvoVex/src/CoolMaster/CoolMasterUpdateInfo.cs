/*
 * Carries the fields parsed from one CoolMasterNet status line from
 * CoolMasterClient.CommandResponse to the delegate registered for its Uid, where CoolMasterStat
 * copies them into its own state. It only holds values and does no checking of its own.
 */
namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster
{
    public class CoolMasterUpdateInfo
    {
        /// <summary>
        /// Set upper-cased by CommandResponse, matching the registration key.
        /// </summary>
        private string uid;
        private bool isOn;
        /// <summary>
        /// Temperatures are 0 when the field lacked a trailing C or F or failed to parse; otherwise
        /// they are in whatever unit the gateway sent.
        /// </summary>
        private double currentTemp;
        private double setPoint;
        private CoolMasterClient.CoolMasterOpMode opMode;
        private GenericState.FanSpeed fanSpeed;
        /// <summary>
        /// True only when the last field of the status line was 1.
        /// </summary>
        private bool demand;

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
        public bool IsOn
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
        public double CurrentTemp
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
        public double SetPoint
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
        public CoolMasterClient.CoolMasterOpMode OpMode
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
        public GenericState.FanSpeed FanSpeed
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
        public bool Demand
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
