/*
 * Represents one thermostat zone on a Zentium bus, addressed by a byte id, behind the heating,
 * cooling and generic thermostat interfaces. Commands go out through the ZentiumBusClient host,
 * and state comes back through Update, which the constructor registers with the host for this id.
 * Update merges each partial ZentiumUpdateInfo into the cached fields and forwards only the values
 * it received, converted to GenericState terms, as a ZoneUpdateInfo to OnFeedback. Off and On work
 * as a pair: Off saves the running mode in m_OpModeOnOff, and On sends it back.
 */
using System;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign
{
    public class ZentiumStat : IHeatingThermostat, ICoolingThermostat, IThermostat
    {
        #region Fields

        DebugLevel _debug;
        ZentiumBusClient _host;
        byte _id;
        bool _heating;
        bool _cooling;
        ZoneUpdateDelegate _onFeedback;
        double _setPoint;
        double _currentTemp;
        bool _isOn;
        ZentiumBusClient.ZentiumOpMode m_OpMode;
        /// <summary>
        /// Mode that On restores. Only Off writes it, so it holds the enum's default value until
        /// Off has run with a running mode.
        /// </summary>
        ZentiumBusClient.ZentiumOpMode m_OpModeOnOff;
        ZentiumBusClient.ZentiumFanSpeed m_ZentiumFanSpeed;
        ZentiumBusClient.ZentiumFanMode m_FanMode;
        ZentiumBusClient.ZentiumDemand m_Demand;
        /// <summary>
        /// Cached demand flags. InDemand and the forwarded Demand flag are both derived from these
        /// two, not from m_Demand.
        /// </summary>
        bool _heatingDemand;
        bool _coolingDemand;

        #endregion

        #region Constructor

        public ZentiumStat(byte id, ZentiumBusClient host, Configuration.Mode mode)
        {
            _id = id;
            _host = host;
            // Feedback that arrives before OnFeedback is assigned still updates the cached fields;
            // Update skips only the callback.
            _host.RegisterZentiumFeedback(_id, Update);
            // HeatAndCool sets both flags, and a mode other than Heat, Cool or HeatAndCool leaves
            // both false.
            _heating = (mode == Configuration.Mode.Heat || mode == Configuration.Mode.HeatAndCool);
            _cooling = (mode == Configuration.Mode.Cool || mode == Configuration.Mode.HeatAndCool);
        }
        #endregion

        #region Properties

        public string StatCode
        {
            get
            {
                return "pb";
            }
        }

        /// <summary>
        /// Setting this also sets the host's level, so when several stats share one host, the last
        /// value set applies to the host.
        /// </summary>
        public DebugLevel Debug
        {
            get { return _debug; }
            set
            {
                _host.Debug = value;
                _debug = value;
            }
        }

        public byte Id
        {
            get
            {
                return _id;
            }
        }

        public bool ForHeating
        {
            get
            {
                return _heating;
            }
            set
            {
                _heating = value;
            }
        }

        public bool ForCooling
        {
            get
            {
                return _cooling;
            }
            set
            {
                _cooling = value;
            }
        }

        public ZoneUpdateDelegate OnFeedback
        {
            get
            {
                return _onFeedback;
            }
            set
            {
                _onFeedback = value;
            }
        }

        /// <summary>
        /// The name is built from the id, for example id 12 gives "Zentium: Address '12'", and
        /// cannot be assigned: the setter always throws NotImplementedException.
        /// </summary>
        public string ZoneName
        {
            get
            {
                return string.Format("Zentium: Address '{0}'", _id);
            }
            set
            {
                throw new NotImplementedException("You cannot set a Zentium zone name");
            }
        }

        /// <summary>
        /// Holds the last set point reported in feedback or assigned directly. SetTemp does not
        /// change it, so it shows the old value until the bus reports back.
        /// </summary>
        public double SetPoint
        {
            get
            {
                return _setPoint;
            }
            set
            {
                _setPoint = value;
            }
        }

        public double CurrentTemp
        {
            get
            {
                return _currentTemp;
            }
            private set
            {
                _currentTemp = value;
            }
        }

        public bool IsOn
        {
            get
            {
                return _isOn;
            }
            set
            {
                _isOn = value;
            }
        }

        /// <summary>
        /// Heat and Cool write this before sending, while Off leaves it as it is; OpMode feedback
        /// in Update overwrites it.
        /// </summary>
        public ZentiumBusClient.ZentiumOpMode OpMode
        {
            get
            {
                return m_OpMode;
            }
            set
            {
                m_OpMode = value;
            }
        }


        private ZentiumBusClient.ZentiumOpMode OpModeOnOff
        {
            get
            {
                return m_OpModeOnOff;
            }
        }

        private void SetOpModeOnOff(ZentiumBusClient.ZentiumOpMode param)
        {
            m_OpModeOnOff = param;
        }


        public ZentiumBusClient.ZentiumFanSpeed ZentiumFanSpeed
        {
            get
            {
                return m_ZentiumFanSpeed;
            }
            set
            {
                m_ZentiumFanSpeed = value;
            }
        }

        public ZentiumBusClient.ZentiumFanMode FanMode
        {
            get
            {
                return m_FanMode;
            }
            set
            {
                m_FanMode = value;
            }
        }

        public ZentiumBusClient.ZentiumDemand Demand
        {
            get
            {
                return m_Demand;
            }
            set
            {
                m_Demand = value;
            }
        }

        public bool HeatingDemand
        {
            get
            {
                return _heatingDemand;
            }
            set
            {
                _heatingDemand = value;
            }
        }

        public bool CoolingDemand
        {
            get
            {
                return _coolingDemand;
            }
            set
            {
                _coolingDemand = value;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Only sends the new set point; the cached SetPoint follows once feedback arrives through
        /// Update.
        /// </summary>
        public void SetTemp(double setPoint)
        {
            _host.SetZoneSetPoint(_id, setPoint);
        }

        /// <summary>
        /// Caches and sends the mode saved by the last effective Off. Example: in HeatOnly, Off
        /// sends AwayFrost and saves HeatOnly, then On sends HeatOnly.
        /// </summary>
        public void On()
        {
            OpMode = OpModeOnOff;
            _host.SetOpMode(_id, OpMode);
        }

        public void Off()
        {
            // Once feedback has reported Off or AwayFrost, further Off calls return here, so the
            // saved mode is never replaced by an off-like mode that On would then restore.
            if (OpMode == ZentiumBusClient.ZentiumOpMode.Off || OpMode == ZentiumBusClient.ZentiumOpMode.AwayFrost)
                return;
            SetOpModeOnOff(OpMode);
            // Off is sent as AwayFrost, not as ZentiumOpMode.Off; Update treats both as not on.
            _host.SetOpMode(_id, ZentiumBusClient.ZentiumOpMode.AwayFrost);
        }

        /// <summary>
        /// Heat and Cool cache and send a fixed mode and leave the mode saved for On as it was.
        /// </summary>
        public void Heat()
        {
            OpMode = ZentiumBusClient.ZentiumOpMode.HeatOnly;
            _host.SetOpMode(_id, ZentiumBusClient.ZentiumOpMode.HeatOnly);
        }

        public void Cool()
        {
            OpMode = ZentiumBusClient.ZentiumOpMode.CoolOnly;
            _host.SetOpMode(_id, ZentiumBusClient.ZentiumOpMode.CoolOnly);
        }

        /// <summary>
        /// Splits one generic speed into a Zentium speed and a fan mode, caches both, then sends
        /// the speed before the mode. Medium gives speed Medium and mode Manual; Auto keeps the
        /// current Zentium speed and sets mode Auto; Off gives speed Off and mode Off.
        /// </summary>
        public void SetFanSpeed(GenericState.FanSpeed fanSpeed)
        {
            ZentiumFanSpeed = ConvertFanSpeedBToZ(fanSpeed);
            FanMode = ConvertFanModeBToZ(fanSpeed);
            _host.SetFanSpeed(_id, ZentiumFanSpeed);
            _host.SetFanMode(_id, FanMode);
        }

        /// <summary>
        /// True if either cached demand flag is set; the ZentiumDemand value in Demand plays no
        /// part.
        /// </summary>
        public bool InDemand
        {
            get
            {
                return (HeatingDemand || CoolingDemand);
            }
        }

        /// <summary>
        /// Combines the cached fan mode and speed, so fan mode Off or Auto overrides whatever speed
        /// is cached.
        /// </summary>
        public GenericState.FanSpeed FanSpeed
        {
            get
            {
                return ConvertFanSpeedZToB(FanMode, ZentiumFanSpeed);
            }
        }

        #endregion



        #region Conversion Logic

        /// <summary>
        /// The host calls this with a partial update. A null field means the value was not
        /// reported, so only non-null fields change the cache, and only those are copied into the
        /// ZoneUpdateInfo sent to OnFeedback; Uid is left unset.
        /// </summary>
        private void Update(ZentiumUpdateInfo feedback)
        {
            ZoneUpdateInfo updatedZoneFeedback = new ZoneUpdateInfo();

            if (feedback.HeatingDemand != null) HeatingDemand = feedback.HeatingDemand.Value;
            if (feedback.CoolingDemand != null) CoolingDemand = feedback.CoolingDemand.Value;
            if (feedback.Demand != null) Demand = feedback.Demand.Value;

            // The forwarded Demand flag is recomputed from the cached heating and cooling flags
            // whenever any demand field arrives, even if only the ZentiumDemand value came in.
            if (feedback.HeatingDemand != null || feedback.CoolingDemand != null || feedback.Demand != null)
            {
                updatedZoneFeedback.Demand = (HeatingDemand || CoolingDemand);
            }

            if (feedback.SetPoint != null)
            {
                SetPoint = feedback.SetPoint.Value;
                updatedZoneFeedback.SetPoint = SetPoint;
            }

            if (feedback.CurrentTemp != null)
            {
                CurrentTemp = feedback.CurrentTemp.Value;
                updatedZoneFeedback.CurrentTemp = CurrentTemp;
            }

            // Fan speed and fan mode both feed the one generic FanSpeed. FanMode is handled
            // second, so when both arrive together the final value uses both new fields: with old
            // mode Auto, new speed Fast and mode Manual give Auto first and then High.
            if (feedback.FanSpeed != null)
            {
                ZentiumFanSpeed = feedback.FanSpeed.Value;
                updatedZoneFeedback.FanSpeed = ConvertFanSpeedZToB(FanMode, ZentiumFanSpeed);
            }
            if (feedback.FanMode != null)
            {
                FanMode = feedback.FanMode.Value;
                updatedZoneFeedback.FanSpeed = ConvertFanSpeedZToB(FanMode, ZentiumFanSpeed);
            }

            if (feedback.OpMode != null)
            {
                OpMode = feedback.OpMode.Value;
                // Any mode other than Off or AwayFrost counts as on, the same two modes that make
                // Off return early.
                IsOn = (OpMode != ZentiumBusClient.ZentiumOpMode.Off && OpMode != ZentiumBusClient.ZentiumOpMode.AwayFrost);
                updatedZoneFeedback.IsOn = IsOn;

                updatedZoneFeedback.OpMode = ConvertOpModeZToB(OpMode);
            }

            // The log line prints cached values, including fields this update did not carry.
            if ((Debug & DebugLevel.Stat) != 0)
                CrestronConsole.PrintLine("Zentium Fb: Id:{0}, IsOn:{1}, Demand:{2}, SetPoint:{3:0.00}, CurrentTemp:{4:0.00}, FanMode:{5}, FanSpeed:{6}, OpMode:{7}", _id, IsOn, Demand, SetPoint, CurrentTemp, FanMode, FanSpeed, OpMode);

            // An exception thrown by the subscriber is caught and printed, so it does not
            // propagate out of Update.
            try
            {
                if (OnFeedback != null)
                    OnFeedback(updatedZoneFeedback);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("ZentiumStat Update Error: " + e.Message);
            }
        }


        /// <summary>
        /// Fan mode takes precedence: Off and Auto decide the result whatever the speed. In other
        /// modes the speed maps one to one, with Fast becoming High and any unlisted speed becoming
        /// Off.
        /// </summary>
        private GenericState.FanSpeed ConvertFanSpeedZToB(ZentiumBusClient.ZentiumFanMode mode, ZentiumBusClient.ZentiumFanSpeed speed)
        {
            if (mode == ZentiumBusClient.ZentiumFanMode.Off)
                return GenericState.FanSpeed.Off;
            if (mode == ZentiumBusClient.ZentiumFanMode.Auto)
                return GenericState.FanSpeed.Auto;

            switch (speed)
            {
                case ZentiumBusClient.ZentiumFanSpeed.Off: return GenericState.FanSpeed.Off;
                case ZentiumBusClient.ZentiumFanSpeed.Low: return GenericState.FanSpeed.Low;
                case ZentiumBusClient.ZentiumFanSpeed.Medium: return GenericState.FanSpeed.Medium;
                case ZentiumBusClient.ZentiumFanSpeed.Fast: return GenericState.FanSpeed.High;
            }
            return GenericState.FanSpeed.Off;
        }

        /// <summary>
        /// Off and AwayFrost both map to generic Off, and a mode not listed here becomes Undefined
        /// rather than Off.
        /// </summary>
        private GenericState.OpMode ConvertOpModeZToB(ZentiumBusClient.ZentiumOpMode v)
        {
            switch (v)
            {
                case ZentiumBusClient.ZentiumOpMode.Off:
                case ZentiumBusClient.ZentiumOpMode.AwayFrost: return GenericState.OpMode.Off;
                case ZentiumBusClient.ZentiumOpMode.CoolOnly: return GenericState.OpMode.Cool;
                case ZentiumBusClient.ZentiumOpMode.HeatOnly: return GenericState.OpMode.Heat;
                case ZentiumBusClient.ZentiumOpMode.Auto: return GenericState.OpMode.Auto;
            }
            return GenericState.OpMode.Undefined;
        }

        private ZentiumBusClient.ZentiumFanSpeed ConvertFanSpeedBToZ(GenericState.FanSpeed speed)
        {
            switch (speed)
            {
                // Auto has no Zentium speed of its own, so the cached speed is returned and resent
                // unchanged while ConvertFanModeBToZ switches the mode to Auto.
                case GenericState.FanSpeed.Auto: return ZentiumFanSpeed;
                case GenericState.FanSpeed.High: return ZentiumBusClient.ZentiumFanSpeed.Fast;
                case GenericState.FanSpeed.Low: return ZentiumBusClient.ZentiumFanSpeed.Low;
                case GenericState.FanSpeed.Medium: return ZentiumBusClient.ZentiumFanSpeed.Medium;
            }
            return ZentiumBusClient.ZentiumFanSpeed.Off;
        }

        /// <summary>
        /// All three manual speeds share fan mode Manual; the speed itself is carried by
        /// ConvertFanSpeedBToZ, and Off or any unlisted speed gives fan mode Off.
        /// </summary>
        private ZentiumBusClient.ZentiumFanMode ConvertFanModeBToZ(GenericState.FanSpeed speed)
        {
            switch (speed)
            {
                case GenericState.FanSpeed.Auto: return ZentiumBusClient.ZentiumFanMode.Auto;
                case GenericState.FanSpeed.High: return ZentiumBusClient.ZentiumFanMode.Manual;
                case GenericState.FanSpeed.Low: return ZentiumBusClient.ZentiumFanMode.Manual;
                case GenericState.FanSpeed.Medium: return ZentiumBusClient.ZentiumFanMode.Manual;
            }
            return ZentiumBusClient.ZentiumFanMode.Off;
        }
        #endregion
    }

    /// <summary>
    /// Partial feedback for one Zentium zone. Every value is nullable so that a sender can report
    /// only what changed, and ZentiumStat.Update applies just the non-null ones.
    /// </summary>
    public class ZentiumUpdateInfo
    {
        byte m_Address;
        double? m_CurrentTemp;
        double? m_SetPoint;
        ZentiumBusClient.ZentiumOpMode? m_OpMode;
        ZentiumBusClient.ZentiumFanSpeed? m_FanSpeed;
        ZentiumBusClient.ZentiumFanMode? m_FanMode;
        ZentiumBusClient.ZentiumDemand? m_Demand;
        bool? m_HeatingDemand;
        bool? m_CoolingDemand;

        public ZentiumUpdateInfo()
        {
        }

        /// <summary>
        /// ZentiumStat.Update does not read Address.
        /// </summary>
        public byte Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        public double? CurrentTemp
        {
            get
            {
                return m_CurrentTemp;
            }
            set
            {
                m_CurrentTemp = value;
            }
        }

        public double? SetPoint
        {
            get
            {
                return m_SetPoint;
            }
            set
            {
                m_SetPoint = value;
            }
        }

        public ZentiumBusClient.ZentiumOpMode? OpMode
        {
            get
            {
                return m_OpMode;
            }
            set
            {
                m_OpMode = value;
            }
        }

        public ZentiumBusClient.ZentiumFanSpeed? FanSpeed
        {
            get
            {
                return m_FanSpeed;
            }
            set
            {
                m_FanSpeed = value;
            }
        }

        public ZentiumBusClient.ZentiumFanMode? FanMode
        {
            get
            {
                return m_FanMode;
            }
            set
            {
                m_FanMode = value;
            }
        }

        public ZentiumBusClient.ZentiumDemand? Demand
        {
            get
            {
                return m_Demand;
            }
            set
            {
                m_Demand = value;
            }
        }

        public bool? HeatingDemand
        {
            get
            {
                return m_HeatingDemand;
            }
            set
            {
                m_HeatingDemand = value;
            }
        }

        public bool? CoolingDemand
        {
            get
            {
                return m_CoolingDemand;
            }
            set
            {
                m_CoolingDemand = value;
            }
        }

    }
}
