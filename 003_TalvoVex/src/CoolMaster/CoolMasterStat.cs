/*
 * Represents one CoolMasterNet unit as a thermostat zone built on a CoolMasterClient. The
 * constructor registers HandleFeedback with the client for the zone's uid, so each parsed status
 * line for that unit overwrites the cached state here. That state is then forwarded to OnFeedback
 * as a ZoneUpdateInfo, with the mode translated to GenericState.OpMode. The command methods only
 * send text through the client; the cached properties change when the gateway's next status line
 * comes back, not when a command is issued.
 */
using System;
using Crestron.SimplSharp;
using Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster
{
    public class CoolMasterStat : ICoolingThermostat, IThermostat
    {
        private DebugLevel debugLevel;

        private CoolMasterClient cmClient;
        /// <summary>
        /// The uid as given in the configuration, used unchanged in outgoing commands; the client
        /// upper-cases it only for the feedback lookup.
        /// </summary>
        private string uniqueName;

        private bool isOn;
        private double setPoint;
        private double currentTemp;
        private CoolMasterClient.CoolMasterOpMode opMode;
        private GenericState.FanSpeed fanSpeed;
        private bool demand;
        
        private string name;
        private ZoneUpdateDelegate OnFeedbackDelegate;

        public CoolMasterStat(CoolMasterZone zoneCfg, CoolMasterClient client)
        {
            uniqueName = zoneCfg.uid;
            cmClient = client;
            // An empty or missing configured name becomes Unnamed.
            if (string.IsNullOrEmpty(zoneCfg.name))
                ZoneName = "Unnamed";
            else
                ZoneName = zoneCfg.name;
            // If another stat registers the same uid on this client, its handler replaces this one
            // and this instance stops receiving feedback.
            cmClient.RegisterCoolMasterFeedback(zoneCfg.uid, HandleFeedback);
        }
        /// <summary>
        /// Short Code for Controller Type
        /// </summary>
        public string StatCode
        {
            get
            {
                return "cm";
            }
        }
        /// <summary>
        /// Debug level for this instance
        /// </summary>
        public DebugLevel Debug
        {
            get
            {
                return debugLevel;
            }
            set
            { 
                // Also sets the debug level of the client passed in, which controls Bus tracing;
                // if several stats share that client, the last value set applies to all of them.
                cmClient.Debug = value;
                debugLevel = value;
            }
        }
        /// <summary>
        /// Is the unit switched on?
        /// </summary>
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
        /// <summary>
        /// Current Temp Set Point
        /// </summary>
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
        /// <summary>
        /// Actual temp measured at the zone
        /// </summary>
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
        /// <summary>
        /// The Op Mode of the Unit
        /// </summary>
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
        /// <summary>
        /// The Fan Speed
        /// </summary>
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
        /// <summary>
        /// Is there a demand on the system?
        /// </summary>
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
        /// <summary>
        /// Is there a demand resulting from this zone
        /// </summary>
        public bool InDemand
        {
            // Reports the same flag as Demand, which comes from the last field of the unit's
            // status line.
            get
            {
                return Demand;
            }
        }

        /// <summary>
        /// Name of the zone
        /// </summary>
        public string ZoneName
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Callback for feedback events
        /// </summary>
        public ZoneUpdateDelegate OnFeedback
        {
            get
            {
                return OnFeedbackDelegate;
            }
            set
            {
                OnFeedbackDelegate = value;
            }
        }

        /// <summary>
        /// Called from the client's receive path for each status line for this uid; all cached
        /// values are replaced together before the update is passed on.
        /// </summary>
        private void HandleFeedback(CoolMasterUpdateInfo t)
        {
            IsOn = t.IsOn;
            Demand = t.Demand;
            SetPoint = t.SetPoint;
            CurrentTemp = t.CurrentTemp;
            FanSpeed = t.FanSpeed;
            OpMode = t.OpMode;

            if((Debug & DebugLevel.Stat) != 0)
                CrestronConsole.PrintLine("CoolMaster Fb: Id:{0}, IsOn:{1}, Demand:{2}, SetPoint:{3:0.00}, CurrentTemp:{4:0.00}, FanSpeed:{5}, OpMode:{6}", 
                    uniqueName,
                    IsOn,
                    Demand,
                    SetPoint,
                    CurrentTemp,
                    FanSpeed,
                    OpMode);
            // Copied to a local so the delegate cannot become null between the check and the call.
            var update = OnFeedback;
            if(update != null)
            {
                // The OpMode passed on combines power and mode, so a unit that is off is reported
                // as Off whatever its stored mode.
                update( new ZoneUpdateInfo() { IsOn = IsOn, Demand = Demand, SetPoint = SetPoint, CurrentTemp = CurrentTemp, FanSpeed = FanSpeed, OpMode = CoolMasterOpModeToGeneric(IsOn, OpMode)});
            }
        }

        /// <summary>
        /// Folds the power state and the CoolMaster mode into the smaller generic set. Any mode
        /// with isOn false gives Off; when on, Fan reports as Cool and Dry as Heat. Example: (true,
        /// Dry) gives Heat and (false, Cool) gives Off, while values outside the enum give
        /// Undefined.
        /// </summary>
        public GenericState.OpMode CoolMasterOpModeToGeneric(bool isOn, CoolMasterClient.CoolMasterOpMode opMode)
        {

            switch (opMode)
            {
                case CoolMasterClient.CoolMasterOpMode.Auto:
                {
                    if (isOn)
                    {
                        return GenericState.OpMode.Auto;
                    }
                        return GenericState.OpMode.Off;
                }
                case CoolMasterClient.CoolMasterOpMode.Cool:
                {
                    if (isOn)
                    {
                        return GenericState.OpMode.Cool;
                    }
                    return GenericState.OpMode.Off;
                }
                case CoolMasterClient.CoolMasterOpMode.Heat:
                {
                    if (isOn)
                    {
                        return GenericState.OpMode.Heat;
                    }
                    return GenericState.OpMode.Off;
                }
                case CoolMasterClient.CoolMasterOpMode.Fan:
                {
                    if (isOn)
                    {
                        return GenericState.OpMode.Cool;
                    }
                    return GenericState.OpMode.Off;
                }
                case CoolMasterClient.CoolMasterOpMode.Dry:
                {
                    if (isOn)
                    {
                        return GenericState.OpMode.Heat;
                    }
                    return GenericState.OpMode.Off;
                }
                default:
                {
                    return GenericState.OpMode.Undefined;
                }
            }
        }

        /// <summary>
        /// Commands only send text; IsOn and the other properties stay unchanged until feedback for
        /// this uid arrives.
        /// </summary>
        public void On()
        {
            cmClient.CmZoneOn(uniqueName);
        }

        public void Off()
        {
            cmClient.CmZoneOff(uniqueName);
        }

        public void Cool()
        {
            cmClient.CmZoneCool(uniqueName);
        }

        public void Heat()
        {
            cmClient.CmZoneHeat(uniqueName);
        }

        public void Fan()
        {
            cmClient.CmZoneFan(uniqueName);
        }

        /// <summary>
        /// Sent with one decimal place by CmZoneTemp.
        /// </summary>
        public void SetTemp(double temp)
        {
            cmClient.CmZoneTemp(uniqueName, temp);
        }

        /// <summary>
        /// Sent as the character code of the enum value, as built by CmZoneFanSpeed.
        /// </summary>
        public void SetFanSpeed(GenericState.FanSpeed fsp)
        {
            cmClient.CmZoneFanSpeed(uniqueName, fsp);
        }
    }
}
