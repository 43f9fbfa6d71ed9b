/*
 * Models one thermostat zone reached through a named hub, which HubRegistry resolves. The state
 * setters store a value only when it changes and then raise feedback naming that value, so
 * subscribers learn which field moved and read it back through the matching getter. Commands are
 * addressed to this zone, often update a local flag first, and go through the hub connection only
 * when the registry finds the zone, with the outcome recorded as the last message. Set-point
 * requests through SetTemp wait five seconds, so a burst of calls sends one command. Hub name and
 * zone name must be set first.
 */
using System;
using System.Runtime.CompilerServices;
using Crestron.SimplSharp;


namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    //********************************************************************************
    // Class Definition
    //********************************************************************************
    internal sealed class HeatmiserNeoStat : IHeatingThermostat, IThermostat
    {
        //* Attribute:*************************************************************************
        private DebugLevel _debug;
        /// <summary>
        /// Multicast delegate built by AddFeedbackHandler and RemoveFeedbackHandler. While no
        /// handler is attached it is null, and RaiseFeedback then does nothing.
        /// </summary>
        private LegacyStatFeedbackHandler feedbackHandler;
        private ushort _FIRMWARE = 0;          // VERSION_NUMBER
        private ushort _HOLDTIMEHR = 0;
        private ushort _HOLDTIMEMIN = 0;
        private ushort _HOLDTEMPERATURE = 0;
        private ushort _HOLD = 0;
        private ushort _HOLIDAYDAYS = 0;
        /// <summary>
        /// _TEMP and _SETPOINT hold tenths of a degree: CurrentTemp and SetPoint divide them by 10,
        /// so 215 reads as 21.5.
        /// </summary>
        private ushort _TEMP = 0;
        private ushort _SETPOINT = 0;
        private ushort _FROSTTEMP = 0;
        private ushort _FLOORTEMP = 0;
        private ushort _COOLINGTEMP = 0;
        private ushort _COUNTDOWNTIMEHR = 0;
        private ushort _COUNTDOWNTIMEMIN = 0;
        private ushort _SETCOUNTDOWNTIME = 0;
        private ushort _NEXTONHR = 0;
        private ushort _NEXTONMIN = 0;
        private ushort _LOCKPIN = 0;
        private ushort _WRITECOUNT = 0;
        private ushort _OUTPUTDELAY = 0;
        private ushort _MODULATIONLEVEL = 0;
        private ushort _HUMIDITY = 0;
        private ushort _CURFLOORTEMP = 0;
        private ushort _PREHEATHR = 0;
        private ushort _PREHEATMIN = 0;
        private ushort _MINTEMPERATURE = 0;
        private ushort _MAXTEMPERATURE = 0;
        private ushort _DEVICETYPE = 0;
        private string _SENSORTYPE = "";
        private ushort _TIMECLOCKOVERRIDEBIT = 0;
        private ushort _HOLIDAY = 0;
        private ushort _TEMPFORMAT = 0;
        private ushort _HEATING = 0;
        private ushort _COOLING = 0;
        private ushort _AWAY = 0;
        private ushort _FROST = 0;
        private ushort _LOCKED = 0;
        private ushort _IS_THERMOSTAT = 0;
        private ushort _IS_TIME_CLOCK = 0;
        private string _PROGRAM_MODE = "";
        private string _LAST_MESSAGE = "";
        /// <summary>
        /// Starts at 1, so the zone reads as offline until a 0 is set.
        /// </summary>
        private ushort _OFFLINE = 1;


        //* Helpers:*****************************************************************************
        public string StatCode { get { return "hm"; } } 
        /// <summary>
        /// The setter looks up the hub by this stat's hub name and passes the level on before
        /// storing it, so a hub must already be registered under that name.
        /// </summary>
        public DebugLevel Debug { get { return _debug; } set { HubRegistry.FindHub(this.GetHubName()).SetDebugLevel(value); _debug = value; } }

        private string _HubName = null;
        public string GetHubName() { return this._HubName;  }
        public void SetHubName(string data) { this._HubName = data; }

        private string _ZoneName = null;
        /// <summary>
        /// Used both for the registry lookup and as the single entry in every command's zone list;
        /// it stays null until set.
        /// </summary>
        public string ZoneName { get { return this._ZoneName; } set { this._ZoneName = value; } }

        /// <summary>
        /// This flag changes only through SetRegistered. GetRegisteredFlag does not read it and
        /// asks the registry instead.
        /// </summary>
        private bool _registered = false;
        public bool IsRegistered() { return this._registered; }
        public void SetRegistered(bool data) { this._registered = data; }
        /// <summary>
        /// True while either the heating flag or the cooling flag is nonzero.
        /// </summary>
        public bool InDemand
		{ get { return _HEATING > 0 || _COOLING > 0; } }


        //*Register Zone*****************************************************************************
        public void RegisterStat()
        {
            // Registration needs a non-empty hub name. REGISTERED feedback goes out only when the
            // registry accepts the zone, and _registered is not changed here.
            if (!string.IsNullOrEmpty(this.GetHubName()) && HubRegistry.StoreZone(this.GetHubName(), this) == true)
            {
                RaiseFeedback("REGISTERED");
            }

        }

        //***Update Handler**************************************************
        public delegate void LegacyStatFeedbackHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Synchronized locks on this instance, so handlers added and removed from different
        /// threads do not overwrite each other's changes to the delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddFeedbackHandler(LegacyStatFeedbackHandler handler) { feedbackHandler += handler; }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFeedbackHandler(LegacyStatFeedbackHandler handler) { feedbackHandler -= handler; }

        /// <summary>
        /// Fires with a fresh FeedbackArgs holding only the name. The args are passed as the sender
        /// with null event args, so handlers must cast the sender to learn which value changed.
        /// </summary>
        private void RaiseFeedback(string name)
        {
            if (feedbackHandler != null)
            {
                FeedbackArgs args = new FeedbackArgs();
                args.SetName(name);
                feedbackHandler(args, null);
            }
        }

        /// <summary>
        /// Separate from the handler list above; RaiseFeedback does not invoke it.
        /// </summary>
        public ZoneUpdateDelegate OnFeedback { get; set; }

		/// <summary>
		/// Reports 1 or 0 from a live registry lookup of hub name and zone name, not from the
		/// stored _registered flag.
		/// </summary>
		public ushort GetRegisteredFlag(){ return (ushort)((ZoneRegistered() == true) ? 1 : 0);}	//return 1 if zone is registered

        //* Values:*****************************************************************************
        public ushort GetVersionNumber() { return _FIRMWARE; }
        /// <summary>
        /// Every setter from here to SetOfflineFlag follows the same rule: an equal value is
        /// ignored, and a different one is stored and then announced by name. For example,
        /// SetVersionNumber(3) called twice raises VERSION_NUMBER once.
        /// </summary>
        public void SetVersionNumber(ushort data) { if (_FIRMWARE != data) { _FIRMWARE = data; RaiseFeedback("VERSION_NUMBER"); } }

        public ushort GetHoldTimeHr() { return _HOLDTIMEHR; }
        public void SetHoldTimeHr(ushort data) { if (_HOLDTIMEHR != data) { _HOLDTIMEHR = data; RaiseFeedback("HOLD_TIME_HR"); } }

        public ushort GetHoldTimeMin() { return _HOLDTIMEMIN; }
        public void SetHoldTimeMin(ushort data) { if (_HOLDTIMEMIN != data) { _HOLDTIMEMIN = data; RaiseFeedback("HOLD_TIME_MIN"); } }

        public ushort GetHoldTemperature() { return _HOLDTEMPERATURE; }
        public void SetHoldTemperature(ushort data) { if (_HOLDTEMPERATURE != data) { _HOLDTEMPERATURE = data; RaiseFeedback("HOLD_TEMPERATURE"); } }

        public ushort GetHold() { return _HOLD; }
        public void SetHold(ushort data) { if (_HOLD != data) { _HOLD = data; RaiseFeedback("HOLD"); } }

        public ushort GetHolidayDays() { return _HOLIDAYDAYS; }
        public void SetHolidayDays(ushort data) { if (_HOLIDAYDAYS != data) { _HOLIDAYDAYS = data; RaiseFeedback("HOLIDAY_DAYS"); } }

        /// <summary>
        /// Converts tenths to degrees, e.g. a _TEMP of 198 gives 19.8.
        /// </summary>
        public double CurrentTemp { get { return this.GetTemperature() / 10d; } }

        public ushort GetTemperature() { return _TEMP; }
        public void SetTemperature(ushort data) { if (_TEMP != data) { _TEMP = data; RaiseFeedback("TEMP"); } }

        public double SetPoint
        {
            get { return this.GetSetPoint() / 10d; }
            // Scales degrees to tenths and truncates, e.g. 21.56 becomes 215.6 and then 215. This
            // changes only local state and sends nothing.
            set { this.SetSetPoint((ushort)(value * 10d)); }
        }

        public ushort GetSetPoint() { return _SETPOINT; }
        public void SetSetPoint(ushort data) { if (_SETPOINT != data) { _SETPOINT = data; RaiseFeedback("SETPOINT"); } }

        public ushort GetFrostTemperature() { return _FROSTTEMP; }
        public void SetFrostTemperature(ushort data) { if (_FROSTTEMP != data) { _FROSTTEMP = data; RaiseFeedback("FROSTTEMP"); } }

        public ushort GetFloorTemperature() { return _FLOORTEMP; }
        public void SetFloorTemperature(ushort data) { if (_FLOORTEMP != data) { _FLOORTEMP = data; RaiseFeedback("FLOORTEMP"); } }

        public ushort GetCoolingTemperature() { return _COOLINGTEMP; }
        public void SetCoolingTemperature(ushort data) { if (_COOLINGTEMP != data) { _COOLINGTEMP = data; RaiseFeedback("COOLING_TEMP"); } }

        public ushort GetCountdownTimeHr() { return _COUNTDOWNTIMEHR; }
        public void SetCountdownTimeHr(ushort data) { if (_COUNTDOWNTIMEHR != data) { _COUNTDOWNTIMEHR = data; RaiseFeedback("COUNTDOWNTIME_HR"); } }

        public ushort GetCountdownTimeMin() { return _COUNTDOWNTIMEMIN; }
        public void SetCountdownTimeMin(ushort data) { if (_COUNTDOWNTIMEMIN != data) { _COUNTDOWNTIMEMIN = data; RaiseFeedback("COUNTDOWNTIME_MIN"); } }

        public ushort GetSetCountdownTime() { return _SETCOUNTDOWNTIME; }
        public void SetSetCountdownTime(ushort data) { if (_SETCOUNTDOWNTIME != data) { _SETCOUNTDOWNTIME = data; RaiseFeedback("SET_COUNTDOWNTIME"); } }

        public ushort GetNextOnHr() { return _NEXTONHR; }
        public void SetNextOnHr(ushort data) { if (_NEXTONHR != data) { _NEXTONHR = data; RaiseFeedback("NEXTON_HR"); } }

        public ushort GetNextOnMin() { return _NEXTONMIN; }
        public void SetNextOnMin(ushort data) { if (_NEXTONMIN != data) { _NEXTONMIN = data; RaiseFeedback("NEXTON_MIN"); } }

        public ushort GetLockPin() { return _LOCKPIN; }
        public void SetLockPin(ushort data) { if (_LOCKPIN != data) { _LOCKPIN = data; RaiseFeedback("LOCK_PIN"); } }

        public ushort GetWriteCount() { return _WRITECOUNT; }
        public void SetWriteCount(ushort data) { if (_WRITECOUNT != data) { _WRITECOUNT = data; RaiseFeedback("WRITE_COUNT"); } }

        public ushort GetOutputDelay() { return _OUTPUTDELAY; }
        public void SetOutputDelay(ushort data) { if (_OUTPUTDELAY != data) { _OUTPUTDELAY = data; RaiseFeedback("OUTPUT_DELAY"); } }

        public ushort GetModulationLevel() { return _MODULATIONLEVEL; }
        public void SetModulationLevel(ushort data) { if (_MODULATIONLEVEL != data) { _MODULATIONLEVEL = data; RaiseFeedback("MODULATION_LEVEL"); } }

        public ushort GetHumidity() { return _HUMIDITY; }
        public void SetHumidity(ushort data) { if (_HUMIDITY != data) { _HUMIDITY = data; RaiseFeedback("HUMIDITY"); } }

        public ushort GetCurrentFloorTemperature() { return _CURFLOORTEMP; }
        public void SetCurrentFloorTemperature(ushort data) { if (_CURFLOORTEMP != data) { _CURFLOORTEMP = data; RaiseFeedback("CURRENT_FLOOR_TEMPERATURE"); } }

        public ushort GetPreheatHr() { return _PREHEATHR; }
        public void SetPreheatHr(ushort data) { if (_PREHEATHR != data) { _PREHEATHR = data; RaiseFeedback("PREHEAT_HR"); } }

        public ushort GetPreheatMin() { return _PREHEATMIN; }
        public void SetPreheatMin(ushort data) { if (_PREHEATMIN != data) { _PREHEATMIN = data; RaiseFeedback("PREHEAT_MIN"); } }

        public ushort GetMinTemperature() { return _MINTEMPERATURE; }
        public void SetMinTemperature(ushort data) { if (_MINTEMPERATURE != data) { _MINTEMPERATURE = data; RaiseFeedback("MIN_TEMPERATURE"); } }

        public ushort GetMaxTemperature() { return _MAXTEMPERATURE; }
        public void SetMaxTemperature(ushort data) { if (_MAXTEMPERATURE != data) { _MAXTEMPERATURE = data; RaiseFeedback("MAX_TEMPERATURE"); } }

        public ushort GetDeviceType() { return _DEVICETYPE; }
        public void SetDeviceType(ushort data) { if (_DEVICETYPE != data) { _DEVICETYPE = data; RaiseFeedback("DEVICE_TYPE"); } }

        public string GetSensorType() { return _SENSORTYPE; }
        /// <summary>
        /// String != compares by value, so assigning the same text again raises no feedback.
        /// </summary>
        public void SetSensorType(string data) { if (_SENSORTYPE != data) { _SENSORTYPE = data; RaiseFeedback("SENSORTYPE"); } }

        public ushort GetTimeClockOverrideBit() { return _TIMECLOCKOVERRIDEBIT; }
        public void SetTimeClockOverrideBit(ushort data) { if (_TIMECLOCKOVERRIDEBIT != data) { _TIMECLOCKOVERRIDEBIT = data; RaiseFeedback("TIME_CLOCK_OVERIDE_BIT"); } }

        public ushort GetHolidayFlag() { return _HOLIDAY; }
        public void SetHolidayFlag(ushort data) { if (_HOLIDAY != data) { _HOLIDAY = data; RaiseFeedback("HOLIDAY"); } }

        public ushort GetTempFormat() { return _TEMPFORMAT; }
        public void SetTempFormat(ushort data) { if (_TEMPFORMAT != data) { _TEMPFORMAT = data; RaiseFeedback("TEMP_FORMAT"); } }

        public ushort GetHeatingFlag() { return _HEATING; }
        public void SetHeatingFlag(ushort data) { if (_HEATING != data) { _HEATING = data; RaiseFeedback("HEATING"); } }

        public ushort GetCoolingFlag() { return _COOLING; }
        public void SetCoolingFlag(ushort data) { if (_COOLING != data) { _COOLING = data; RaiseFeedback("COOLING"); } }

        public ushort GetAwayFlag() { return _AWAY; }
        public void SetAwayFlag(ushort data) { if (_AWAY != data) { _AWAY = data; RaiseFeedback("AWAY"); } }

        public ushort GetFrostFlag() { return _FROST; }
        public void SetFrostFlag(ushort data) { if (_FROST != data) { _FROST = data; RaiseFeedback("FROST"); } }

        public ushort GetLockedFlag() { return _LOCKED; }
        public void SetLockedFlag(ushort data) { if (_LOCKED != data) { _LOCKED = data; RaiseFeedback("LOCKED"); } }

        public ushort GetIsThermostat() { return _IS_THERMOSTAT; }
        public void SetIsThermostat(ushort data) { if (_IS_THERMOSTAT != data) { _IS_THERMOSTAT = data; RaiseFeedback("ISTHERMOSTAT"); } }

        public ushort GetIsTimeClock() { return _IS_TIME_CLOCK; }
        public void SetIsTimeClock(ushort data) { if (_IS_TIME_CLOCK != data) { _IS_TIME_CLOCK = data; RaiseFeedback("ISTIMECLOCK"); } }

        public string GetProgramMode() { return _PROGRAM_MODE; }
        public void SetProgramMode(string data) { if (_PROGRAM_MODE != data) { _PROGRAM_MODE = data; RaiseFeedback("PROGRAMMODE"); } }

        public string GetLastMessage() { return _LAST_MESSAGE; }
        public void SetLastMessage(string data) { if (_LAST_MESSAGE != data) { _LAST_MESSAGE = data; RaiseFeedback("LAST_MSG"); } }

        public ushort GetOfflineFlag() { return _OFFLINE; }
        public void SetOfflineFlag(ushort data) { if (_OFFLINE != data) { _OFFLINE = data; RaiseFeedback("OFFLINE"); } }

        //Verifies if zone is Registered
        private HubConnection GetHubConnection()
        {
            // Returns null when no hub is registered under this stat's hub name.
            HubController hub = HubRegistry.FindHub(this.GetHubName());
            if (hub != null) { return hub.Connection; }
            return null;
        }

		/// <summary>
		/// Registered means a zone name is set and the registry finds that name under this stat's
		/// hub; a null zone name never counts as registered.
		/// </summary>
		private bool ZoneRegistered(){
			if( this.ZoneName != null )
			{
				if( HubRegistry.FindZone( this.GetHubName(), this.ZoneName ) != null ) {return true;}
				else{ return false;	}
			}
			else{ return false;}
		}

		//*Send command to zone via hub*************************
        private void SendCmd(CommandBase cmd)
        {
            // After Connect, the connection status becomes the last message and raises LAST_MSG if
            // it differs. Otherwise nothing is sent, and the last message names the command and
            // the zone, e.g. "CmdAwayOff: [Hall] Stat is not registered!".
            if( ZoneRegistered() == true )
            {
                this.GetHubConnection().Connect(cmd);
                this.SetLastMessage(this.GetHubConnection().GetStatus());
            }
            else { this.SetLastMessage(cmd.ToString() + ": [" + this.ZoneName + "] Stat is not registered!"); }
        }

        //Commands  ********************************
		public void SetAwayOff()
		{
			// Each command targets only this zone by wrapping ZoneName in a one-element array.
			AwayOffCommand c = new AwayOffCommand(); c.zoneNames = new string[] {ZoneName};
			// The local away flag changes before sending and stays changed even when SendCmd finds
			// the zone unregistered and sends nothing.
			this.SetAwayFlag(0);
			this.SendCmd(c);
		}

		public void SetAwayOn()
		{
			AwayOnCommand c = new AwayOnCommand(); c.zoneNames = new string[] {ZoneName};			
			this.SetAwayFlag(1);
			this.SendCmd(c);
		}


        public void BoostOff(ushort time, ushort temp) { SetLastMessage("BoostOff: DEPRECATED USE HOLD"); }
        public void BoostOn(ushort time, ushort temp) { SetLastMessage("BoostOn: DEPRECATED USE HOLD"); }

		public void SetCool()
		{
			CoolCommand c = new CoolCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetCoolDefault(ushort statvalue)
		{
			CoolDefaultCommand c = new CoolDefaultCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetCoolTemp(ushort statvalue)
		{
			// Integer division drops the tenths, e.g. 215 becomes 21, so the command carries whole
			// degrees.
			CoolSetTempCommand c = new CoolSetTempCommand(); c.SetTemperature(statvalue / 10); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void On()
		{	TurnOn(); }
		public void Off()
		{ TurnOff();}

		/// <summary>
		/// Turning on sends frost-off and clears the frost flag. TurnOff does the reverse: it sends
		/// frost-on and sets the flag.
		/// </summary>
		public void TurnOn()
		{
			FrostOffCommand c = new FrostOffCommand(); c.zoneNames = new string[] {ZoneName};
			this.SetFrostFlag(0); this.SendCmd(c);

		}
		public void TurnOff()
		{
			FrostOnCommand c = new FrostOnCommand(); c.zoneNames = new string[] {ZoneName};
			this.SetFrostFlag(1); this.SendCmd(c);
		}
		public void SetFrostTemp(ushort statvalue)
		{
			// Same whole-degree conversion as SetCoolTemp: 75 becomes 7.
			FrostSetTempCommand c = new FrostSetTempCommand(); c.SetFrostTemp(statvalue / 10); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}
		public void Heat()
		{
			HeatCommand c = new HeatCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void Lock(ushort pin)
		{
			LockCommand c = new LockCommand(); 
            // Pads to four digits, e.g. 42 gives "0042". Pins above 9999 give five digits, and
            // only the first four are used.
            char[] digits = pin.ToString("0000").ToCharArray();
            // Casting a char gives its character code, so the digit '0' is sent as 48 and '9' as
            // 57, not as 0 and 9.
            c.SetCode1((ushort)digits[0]);
            c.SetCode2((ushort)digits[1]);
            c.SetCode3((ushort)digits[2]);
            c.SetCode4((ushort)digits[3]);
			c.zoneNames = new string[] {ZoneName};

            // The locked flag is set before sending, whether or not the send actually happens.
            this.SetLockedFlag(1); 
			this.SendCmd(c);
		}

		public void Unlock()
		{
			UnlockCommand c= new UnlockCommand(); c.zoneNames = new string[] {ZoneName};
			this.SetLockedFlag(0);			
			this.SendCmd(c);
		}

		public void SetDelay(ushort statvalue)
		{
			// Delay, differential, user limit and timer hold values pass through unscaled, unlike
			// the temperature commands.
			SetDelayCommand c = new SetDelayCommand(); c.SetDelay(statvalue); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetDiff(ushort statvalue)
		{
			SetDiffCommand c = new SetDiffCommand(); c.SetDiff(statvalue); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetFloorTemp(ushort statvalue)
		{
			// Floor and preheat temperatures are also divided by 10 into whole degrees, e.g. 185
			// becomes 18.
			FloorSetTempCommand c = new FloorSetTempCommand(); c.SetFloorTemp(statvalue / 10); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetPreheatTemp(ushort statvalue)
		{
			PreheatSetTempCommand c = new PreheatSetTempCommand(); c.SetPreheatTemp(statvalue / 10); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void ReadComfort()
		{
			ReadComfortCommand c = new ReadComfortCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetComfort()
		{
			SetComfortCommand c = new SetComfortCommand(); c.SetComfortLevels(null); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void ReadTimeclock()
		{
			ReadTimeclockCommand c = new ReadTimeclockCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetTimeclock()
		{
			SetTimeclockCommand c = new SetTimeclockCommand(); c.SetTimeclock(null); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetUserLimit(ushort statvalue)
		{
			UserLimitCommand c = new UserLimitCommand(); c.SetUserLimit(statvalue); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void ViewRoc()
		{
			ViewRocCommand c = new ViewRocCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void TimerOn()
		{
			TimerOnCommand c = new TimerOnCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void TimerHoldOn(ushort statvalue)
		{
			TimerHoldOnCommand c = new TimerHoldOnCommand(); c.SetTimerHoldOn(statvalue); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void TimerHoldOff(ushort statvalue)
		{
			TimerHoldOffCommand c = new TimerHoldOffCommand(); c.SetTimerHoldOff(statvalue); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetHoldCommand(ushort temp, ushort hours, ushort minutes)
		{
			// temp is in tenths and is sent as whole degrees, e.g. 225 becomes 22; hours and
			// minutes go out unchanged.
			HoldCommand c = new HoldCommand();
            c.SetHoldTemp(temp / 10);
            c.SetHoldHours(hours);
            c.SetHoldMinutes(minutes);
            c.zoneNames = new string[] { ZoneName };
			
			// Zero hours with zero minutes means no hold: only the hold flag is cleared, and the
			// stored hold time keeps its old values. Any other duration, e.g. 1 hour 30 minutes,
			// sets the flag and stores both parts.
			if (hours == 0 && minutes == 0) {
				this.SetHold(0);
			} else {
				this.SetHold(1);
				this.SetHoldTimeHr(hours);
				this.SetHoldTimeMin(minutes);
			}
			this.SendCmd(c);
		}

		public void ReadFirmware()
		{
			FirmwareCommand c= new FirmwareCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void ReadHoursRun()
		{
			HoursRunCommand c= new HoursRunCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}
		public void ReadTempLog()
		{
			TempLogCommand c= new TempLogCommand(); c.zoneNames = new string[] {ZoneName};
			this.SendCmd(c);
		}

		public void SetTemp(double statvalue)
		{
            // Converts degrees to tenths with truncation, e.g. 20.5 gives 205, and hands the
            // result to the delayed set-point path.
            this.ApplyPendingSetPoint((ushort)(statvalue * 10));
		}

		//******
		private ushort settemp = 0;
		/// <summary>
		/// Created on the first set-point request and reset on later ones rather than recreated.
		/// </summary>
		private CTimer tmrSetTemp = null;
		public void ApplyPendingSetPoint(ushort statvalue)
		{
			// Requests for an unregistered zone are ignored entirely: no local set-point change,
			// no timer and no poll reset.
			if (this.ZoneRegistered() == true) {
				settemp = statvalue;
				// The local set-point and its SETPOINT feedback update at once, five seconds
				// before the command goes out.
				this.SetSetPoint(statvalue);
				if (tmrSetTemp == null) {
					// Fires SetThermoTemp once after 5000 ms. Each later call within that time
					// restarts the full wait, so calls at 0 s and 3 s produce one send at 8 s.
					tmrSetTemp = new CTimer (SetThermoTemp, 5000);
				} else {
					tmrSetTemp.Reset (5000);
				}
                // Also restarts the hub's poll timer each time a set-point is queued.
                HubRegistry.FindHub(this.GetHubName()).ResetPollTimer();
			}
		}
		/// <summary>
		/// Reads settemp when the timer fires, so only the latest request is sent, as whole degrees
		/// (215 becomes 21). Going through SendCmd checks registration again at send time.
		/// </summary>
		private void SetThermoTemp (object e) {
			SetTempCommand c = new SetTempCommand ();
            c.SetTemp(settemp / 10);
            c.zoneNames = new string[] { ZoneName };
			this.SendCmd(c);}
    }


	//*************************************************************************************************************
	//Feedback Arguments
    internal sealed class FeedbackArgs
	{
		//Attributes:*********************************************
		private string _type;
		/// <summary>
		/// RaiseFeedback fills only the name; value and text stay at their defaults, 0 and null.
		/// </summary>
		private ushort _value;
		private string _text;

		public FeedbackArgs(){}		    //Constructor

		public string GetName() {return this._type;}
		public void SetName(string data) {this._type = data;}
		public ushort GetValue() {return this._value;}
		public void SetValue(ushort data) {this._value = data;}
		public string GetText() {return this._text;}
		public void SetText(string data) {this._text = data;}


	}
}
