/*
 * Links one zone's thermostat devices to BACnet objects that Crestron Home reads and writes, and
 * also defines a severity-mapping logger and several JSON request commands. ZoneController holds
 * at most one heating stat and one cooling stat, which may be the same object. Stat feedback
 * handlers write temperature, setpoint, mode, demand and fan speed into the public BACnet objects.
 * BACnet change events carrying EventId 4 push setpoint, mode and fan speed back to the stats. The
 * BACnet object fields must be assigned before any stat is attached or any Subscribe method is
 * called, because every handler dereferences them. The shared currentMode decides which stat feeds
 * the single temperature and setpoint objects.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    /// <summary>
    /// Routes library log calls to the Crestron error log, choosing the ErrorLog method by
    /// severity.
    /// </summary>
    internal sealed class BridgeLogger : ILogger
    {
        public BridgeLogger()
        {
        }

        /// <summary>
        /// Notice, Warning and Error go to the matching ErrorLog call, with message as the format
        /// string and args filling its placeholders. Any other severity value is still written, as
        /// an error.
        /// </summary>
        public void Log(LogSeverity severity, string message, params object[] args)
        {
            if (severity == LogSeverity.Notice)
            {
                ErrorLog.Notice(message, args);
            }
            else if (severity == LogSeverity.Warning)
            {
                ErrorLog.Warn(message, args);
            }
            else if (severity == LogSeverity.Error)
            {
                ErrorLog.Error(message, args);
            }
            else
            {
                // The severity is prepended to the message text before formatting, so args still
                // fill the placeholders in the message.
                ErrorLog.Error("Unhandled Severity: " + severity + ": " + message, args);
            }
        }
    }

    /// <summary>
    /// Request that puts the listed zones into away mode; the reply text is kept in Response.
    /// </summary>
    internal sealed class AwayOnCommand : CommandBase
    {
        public string Response; // msg

        public AwayOnCommand()
        {
        }

        public override string GetJsonPayload()
        {
            // The inherited zoneNames is serialized by Json.NET and used as the value of the
            // AWAY_ON key, so a single-name list gives {"AWAY_ON": ["name"]}.
            return string.Concat("{\"AWAY_ON\": ", JsonConvert.SerializeObject(zoneNames), "}");
        }

        public override void SetJsonPayload(string json)
        {
            // Response gets whatever ParseJsonValue extracts from the reply and is overwritten on
            // each reply.
            this.Response = ParseJsonValue(json);
        }

        public override string ToString()
        {
            return "CmdAwayOn";
        }
    }

    /// <summary>
    /// Keeps one zone's heating and cooling stats in step with six BACnet objects. Stat feedback
    /// flows into the objects, and BACnet writes flow back to the stats, gated by currentMode.
    /// </summary>
    internal sealed class ZoneController
    {
        /// <summary>
        /// Set only through SetDebugLevel; the Bri bit turns on the console traces in every
        /// handler.
        /// </summary>
        private DebugLevel debugLevel;
        /// <summary>
        /// Either slot may be null. A Zentium stat that is for both heating and cooling fills both
        /// slots with the same object, which is why later code tests heatingStat != coolingStat.
        /// </summary>
        private IHeatingThermostat heatingStat;
        private ICoolingThermostat coolingStat;
        /// <summary>
        /// Current temperature in tenths of a degree, as produced by GetCurrentTemp.
        /// </summary>
        public BACnetHostAnalogInputObject CurrentTempObject;
        /// <summary>
        /// One setpoint object shared by heating and cooling: it carries the heating setpoint in
        /// Off or Heat and the cooling setpoint in Cool.
        /// </summary>
        public BACnetHostAnalogValueObject HeatSetPointObject;
        /// <summary>
        /// Holds mode numbers that OnModeChange casts straight back to OpMode, so the values
        /// written here must match the enum's underlying values.
        /// </summary>
        public BACnetHostAnalogValueObject ModeObject;
        /// <summary>
        /// Demand is 0 for none, 1 for heating and 2 for cooling in every handler that writes it.
        /// </summary>
        public BACnetHostAnalogInputObject DemandObject;
        /// <summary>
        /// The fan speed written by Crestron Home and applied to the cooling stat; FanSpeedObject
        /// is the speed reported back.
        /// </summary>
        public BACnetHostAnalogValueObject CoolFanSpeedObject;
        public BACnetHostAnalogInputObject FanSpeedObject;

        /// <summary>
        /// Starts Off. It is changed by SetOpMode, the legacy FROST branch and Zentium mode
        /// feedback, and it selects which stat supplies temperature and setpoint.
        /// </summary>
        private GenericState.OpMode currentMode = GenericState.OpMode.Off;
        /// <summary>
        /// The zone ids are stored and returned here but not read by any other member of this
        /// class.
        /// </summary>
        private uint heatingZoneId;
        private uint coolingZoneId;

        /// <summary>
        /// Only records the ids. Stats and BACnet objects are attached afterwards by the caller.
        /// </summary>
        public ZoneController(uint coolingId, uint heatingId)
        {
            SetCoolingZoneId(coolingId);
            SetHeatingZoneId(heatingId);
        }

        /// <summary>
        /// The heating stat's name wins when both stats are attached; the result is empty when
        /// neither is.
        /// </summary>
        public string GetZoneName()
        {
            if (heatingStat != null)
            {
                return heatingStat.ZoneName;
            }
            if (coolingStat != null)
            {
                return coolingStat.ZoneName;
            }
            return string.Empty;
        }

        /// <summary>
        /// With heating code h1 and cooling code c1 this gives "h1:c1". A dual Zentium stat yields
        /// its own code twice, and "--" means no stat is attached.
        /// </summary>
        public string GetStatCodes()
        {
            if (heatingStat != null && coolingStat != null)
            {
                return heatingStat.StatCode + ":" + coolingStat.StatCode;
            }
            if (heatingStat != null)
            {
                return heatingStat.StatCode;
            }
            if (coolingStat != null)
            {
                return coolingStat.StatCode;
            }
            return "--";
        }

        public string GetHeatingZoneName()
        {
            if (heatingStat != null)
            {
                return heatingStat.ZoneName;
            }
            return string.Empty;
        }

        public string GetCoolingZoneName()
        {
            if (coolingStat != null)
            {
                return coolingStat.ZoneName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Any value other than Heating or Cooling reports false.
        /// </summary>
        public bool IsStatPresent(ZoneController.StatKind kind)
        {
            if (kind == ZoneController.StatKind.Heating)
            {
                return heatingStat != null;
            }
            if (kind != ZoneController.StatKind.Cooling)
            {
                return false;
            }
            return coolingStat != null;
        }

        /// <summary>
        /// Stat codes are lower-cased before comparing while statCode is not, so callers must pass
        /// lowercase. A match on either stat sets the zone-wide debugLevel used for both.
        /// </summary>
        public void SetDebugLevel(string statCode, DebugLevel level)
        {
            if (heatingStat != null && heatingStat.StatCode.ToLower() == statCode)
            {
                CrestronConsole.PrintLine("Setting Debug for Heating '{0}' to '{1}'", new object[] { this.GetZoneName(), level });
                debugLevel = level;
                heatingStat.Debug = level;
            }
            if (coolingStat != null && coolingStat.StatCode.ToLower() == statCode)
            {
                CrestronConsole.PrintLine("Setting Debug for Cooling '{0}' to '{1}'", new object[] { this.GetZoneName(), level });
                debugLevel = level;
                coolingStat.Debug = level;
            }
        }

        public uint GetHeatingZoneId()
        {
            return heatingZoneId;
        }

        public void SetHeatingZoneId(uint zoneId)
        {
            heatingZoneId = zoneId;
        }

        public uint GetCoolingZoneId()
        {
            return coolingZoneId;
        }

        public void SetCoolingZoneId(uint zoneId)
        {
            coolingZoneId = zoneId;
        }

        /// <summary>
        /// A legacy stat can only fill the heating slot. Its feedback handler casts heatingStat
        /// back to HeatmiserNeoStat, so that slot must keep this type afterwards.
        /// </summary>
        public void AttachLegacyStat(HeatmiserNeoStat stat)
        {
            heatingStat = stat;
            stat.AddFeedbackHandler(new HeatmiserNeoStat.LegacyStatFeedbackHandler(this.OnLegacyStatFeedback));
        }

        /// <summary>
        /// A stat flagged for both heating and cooling fills both slots and is subscribed once
        /// through each slot.
        /// </summary>
        public void AttachZentiumStat(PolarBearDesign.ZentiumStat stat)
        {
            if (stat.ForHeating)
            {
                heatingStat = stat;
                heatingStat.OnFeedback += new ZoneUpdateDelegate(this.OnZentiumUpdate);
            }
            if (stat.ForCooling)
            {
                coolingStat = stat;
                coolingStat.OnFeedback += new ZoneUpdateDelegate(this.OnZentiumUpdate);
            }
        }

        /// <summary>
        /// Fills only the cooling slot and replaces any cooling stat attached earlier.
        /// </summary>
        public void AttachCoolMasterStat(CoolMaster.CoolMasterStat stat)
        {
            coolingStat = stat;
            coolingStat.OnFeedback += new ZoneUpdateDelegate(this.OnCoolMasterUpdate);
        }

        /// <summary>
        /// Returns tenths of a degree from the stat that owns the current mode, preferring heating
        /// when Off. A reading of 21.5 gives 215. Auto, or Heat with no heating stat, falls through
        /// to 0.
        /// </summary>
        private uint GetCurrentTemp()
        {
            if (heatingStat != null)
            {
                if (currentMode == GenericState.OpMode.Heat || currentMode == GenericState.OpMode.Off)
                {
                    return (uint)(heatingStat.CurrentTemp * 10);
                }
            }
            if (coolingStat != null)
            {
                if (currentMode == GenericState.OpMode.Cool || currentMode == GenericState.OpMode.Off)
                {
                    return (uint)(coolingStat.CurrentTemp * 10);
                }
            }
            return 0;
        }

        /// <summary>
        /// Refreshes the temperature on every update, then reconciles the zone mode with the unit's
        /// on/off state. Other values are published only while the zone is in Cool.
        /// </summary>
        private void OnCoolMasterUpdate(ZoneUpdateInfo info)
        {
            CurrentTempObject.PresentValue.Value = GetCurrentTemp();

            if (currentMode == GenericState.OpMode.Cool)
            {
                // The unit was switched off at the device while the zone is in Cool, so the mode
                // is reported as 0 and SetOpMode(Off) sends Off to the attached stats.
                if (info.IsOn.Value == false)
                {
                    ModeObject.PresentValue.Value = 0;
                    SetOpMode(GenericState.OpMode.Off);
                }
                else
                {
                    HeatSetPointObject.PresentValue.Value = (uint)info.SetPoint.Value;
                    // A true demand maps to 2, the cooling code used across this class.
                    DemandObject.PresentValue.Value = Convert.ToUInt32((info.Demand.Value == true ? 2 : 0));
                    FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(info.FanSpeed.Value);
                }
            }
            else
            {
                // A unit switched on while the zone is not in Cool forces the zone into Cool. A
                // unit switched off in that state is ignored.
                if (info.IsOn.Value == true)
                {
                    ModeObject.PresentValue.Value = 2;
                    // SetOpMode sends HeatSetPointObject's existing value to the cooling stat
                    // before the following lines replace that value with the unit's setpoint.
                    SetOpMode(GenericState.OpMode.Cool);

                    HeatSetPointObject.PresentValue.Value = (uint)info.SetPoint.Value;
                    DemandObject.PresentValue.Value = Convert.ToUInt32((info.Demand.Value == true ? 2 : 0));
                    FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(info.FanSpeed.Value);
                }
            }
        }

        /// <summary>
        /// The legacy stat passes its FeedbackArgs as the sender, not as args. The reported name
        /// picks which BACnet object is refreshed, and unrecognised names are ignored.
        /// </summary>
        private void OnLegacyStatFeedback(object sender, EventArgs args)
        {
            FeedbackArgs feedback = sender as FeedbackArgs;
            string name = feedback.GetName();

            if (name != null)
            {
                if (name == "TEMP")
                {
                    // Goes through GetCurrentTemp, so in Cool with a cooling stat the cooling
                    // stat's temperature is shown instead.
                    CurrentTempObject.PresentValue.Value = this.GetCurrentTemp();
                    return;
                }
                else if (name == "SETPOINT")
                {
                    if ((debugLevel & DebugLevel.Bri) != 0)
                    {
                        CrestronConsole.PrintLine("Stat: '{0}' assigning BACnet setpoint '{1}'", new object[]
                        {
                            heatingStat.ZoneName,
                            heatingStat.SetPoint
                        });
                    }
                    // The heating setpoint is only published while heating owns the shared
                    // setpoint object, so a cooling setpoint shown in Cool is not overwritten.
                    if (currentMode == GenericState.OpMode.Off || currentMode == GenericState.OpMode.Heat)
                    {
                        HeatSetPointObject.PresentValue.Value = (uint)heatingStat.SetPoint;
                    }
                    return;
                }
                else if (name == "FROST")
                {
                    if (currentMode == GenericState.OpMode.Off || currentMode == GenericState.OpMode.Heat)
                    {
                        // A frost flag of 1 reports Off; any other value reports Heat. The mode is
                        // set directly rather than through SetOpMode, so no commands are sent back
                        // to the stat.
                        currentMode = ((((HeatmiserNeoStat)heatingStat).GetFrostFlag() == 1) ? GenericState.OpMode.Off : GenericState.OpMode.Heat);
                        ModeObject.PresentValue.Value = Convert.ToUInt32(currentMode);
                    }
                    else if (currentMode == GenericState.OpMode.Cool && ((HeatmiserNeoStat)heatingStat).GetFrostFlag() == 0)
                    {
                        ModeObject.PresentValue.Value = 1;
                        SetOpMode(GenericState.OpMode.Heat);
                    }
                    return;
                }
                else if (name != "HEATING" && name != "COOLING")
                {
                    return;
                }
                ushort demand = 0;
                // The heating flag takes priority, so with both flags set the demand is 1.
                if (((HeatmiserNeoStat)heatingStat).GetHeatingFlag() > 0)
                {
                    demand = 1;
                }
                else if (((HeatmiserNeoStat)heatingStat).GetCoolingFlag() > 0)
                {
                    demand = 2;
                }
                // Demand is only published in Off or Heat, which leaves the value from a cooling
                // stat untouched in Cool.
                if (currentMode == GenericState.OpMode.Off || currentMode == GenericState.OpMode.Heat)
                {
                    DemandObject.PresentValue.Value = Convert.ToUInt32(demand);
                    return;
                }
            }
        }

        /// <summary>
        /// Applies only the fields of info that carry values, in a fixed order. Mode comes first so
        /// that demand, temperature and setpoint below are chosen for the new mode.
        /// </summary>
        private void OnZentiumUpdate(ZoneUpdateInfo info)
        {
            if ((debugLevel & DebugLevel.Bri) != 0)
            {
                CrestronConsole.PrintLine("Zentium Update: '{0}' ", new object[] { this.GetZoneName() });
            }
            if (info.OpMode.HasValue)
            {
                if ((debugLevel & DebugLevel.Bri) != 0)
                {
                    CrestronConsole.PrintLine(" -- Mode  : '{0}' ", new object[] { info.OpMode.Value });
                }
                // currentMode is set before SetOpMode runs, so its switch sees an unchanged mode.
                // Heat, Cool and Auto therefore send no commands, and only Off turns the stats off
                // and reports the fan as off.
                currentMode = info.OpMode.Value;
                ModeObject.PresentValue.Value = Convert.ToUInt32(currentMode);
                SetOpMode(currentMode);
            }

            if (info.Demand.HasValue)
            {
                if ((debugLevel & DebugLevel.Bri) != 0)
                {
                    CrestronConsole.PrintLine(" -- Demand: '{0}' ", new object[] { info.Demand });
                }

                // Demand stays 0 when the stat reports none, or when the zone is Off.
                ushort demand = 0;
                if (info.Demand.Value == true)
                {
                    switch (currentMode)
                    {
                        case GenericState.OpMode.Off:
                            break;
                        case GenericState.OpMode.Auto:
                            // Auto takes the direction from the heating slot's Zentium demand, so
                            // that slot must hold a ZentiumStat.
                            var stat = (PolarBearDesign.ZentiumStat)heatingStat;
                            if (stat.Demand == PolarBearDesign.ZentiumBusClient.ZentiumDemand.Heating)
                            {
                                demand = 1;
                            }
                            else if (stat.Demand == PolarBearDesign.ZentiumBusClient.ZentiumDemand.Cooling)
                            {
                                demand = 2;
                            }
                            break;
                        case GenericState.OpMode.Heat:
                            demand = 1;
                            break;
                        case GenericState.OpMode.Cool:
                            demand = 2;
                            break;
                    }
                }
                DemandObject.PresentValue.Value = Convert.ToUInt32(demand);
            }

            if (info.FanSpeed.HasValue)
            {
                if ((debugLevel & DebugLevel.Bri) != 0)
                {
                    CrestronConsole.PrintLine(" -- Fan Sp: '{0}' ", new object[] { info.FanSpeed });
                }
                FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(info.FanSpeed.Value);
            }

            if (info.CurrentTemp.HasValue)
            {
                if ((debugLevel & DebugLevel.Bri) != 0)
                {
                    CrestronConsole.PrintLine(" -- Temp  : '{0}' ", new object[] { info.CurrentTemp });
                }
                // The value is read from the stats through GetCurrentTemp, not from info, so it is
                // 0 in Auto.
                CurrentTempObject.PresentValue.Value = GetCurrentTemp();
            }

            if (info.SetPoint.HasValue)
            {
                if ((debugLevel & DebugLevel.Bri) != 0)
                {
                    CrestronConsole.PrintLine(" -- Set Pt: '{0}' ", new object[] { info.SetPoint });
                }
                // Takes the setpoint from the stat that owns the current mode rather than from
                // info; in Auto the object is left unchanged.
                if (currentMode == GenericState.OpMode.Off || currentMode == GenericState.OpMode.Heat)
                {
                    HeatSetPointObject.PresentValue.Value = (uint)heatingStat.SetPoint;
                }
                else if (currentMode == GenericState.OpMode.Cool)
                {
                    HeatSetPointObject.PresentValue.Value = (uint)coolingStat.SetPoint;
                }
            }
        }

        /// <summary>
        /// Must run after HeatSetPointObject is assigned.
        /// </summary>
        public void SubscribeHeatingSetPoint()
        {
            HeatSetPointObject.BACnetObjectChange += new BACnetEventHandler(this.OnSetPointChange);
        }

        /// <summary>
        /// Acts only on EventId 4. The written value goes to the heating stat in Off or Heat and to
        /// the cooling stat in Cool; Auto applies nothing.
        /// </summary>
        private void OnSetPointChange(object sender, BACnetEventArgs args)
        {
            if ((debugLevel & DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Heating))
            {
                CrestronConsole.PrintLine("Crestron Home: Requesting Heating '{0}' Set point to: {1} : {2}, {3}", new object[]
                {
                    heatingStat.ZoneName,
                    HeatSetPointObject.PresentValue.ValueFeedback * 10,
                    args.EventId,
                    currentMode
                });
            }
            if ((debugLevel & DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Cooling))
            {
                CrestronConsole.PrintLine("Crestron Home: Requesting Cooling '{0}' Set point to: {1} : {2}, {3}", new object[]
                {
                    coolingStat.ZoneName,
                    HeatSetPointObject.PresentValue.ValueFeedback * 10,
                    args.EventId,
                    currentMode
                });
            }
            if (args.EventId == 4)
            {
                if (heatingStat != null)
                {
                    if (currentMode == GenericState.OpMode.Off || currentMode == GenericState.OpMode.Heat)
                    {
                        // Skips zero, and skips a value equal to the stat's setpoint as a ushort.
                        // With a stat at 21, a write of 22 sends SetTemp(22) while a write of 21
                        // sends nothing.
                        if (HeatSetPointObject.PresentValue.ValueFeedback != (ushort)heatingStat.SetPoint && HeatSetPointObject.PresentValue.ValueFeedback > 0)
                        {
                            if ((debugLevel & DebugLevel.Bri) != 0)
                            {
                                CrestronConsole.PrintLine("Crestron Home Heating: Setting '{0}' Set point to: {1}", new object[]
                                {
                                    heatingStat.ZoneName,
                                    HeatSetPointObject.PresentValue.ValueFeedback
                                });
                            }
                            heatingStat.SetTemp(HeatSetPointObject.PresentValue.ValueFeedback);
                        }
                    }
                }
                if (coolingStat != null && currentMode == GenericState.OpMode.Cool)
                {
                    if ((debugLevel & DebugLevel.Bri) != 0)
                    {
                        CrestronConsole.PrintLine("CoolMaster: Bacnet Value '{0}', Ref Set point '{1}'", new object[]
                        {
                            HeatSetPointObject.PresentValue.ValueFeedback,
                            coolingStat.SetPoint
                        });
                    }
                    if (HeatSetPointObject.PresentValue.ValueFeedback != (ushort)coolingStat.SetPoint && HeatSetPointObject.PresentValue.ValueFeedback > 0)
                    {
                        if ((debugLevel & DebugLevel.Bri) != 0)
                        {
                            CrestronConsole.PrintLine("Crestron Home Cooling: Setting '{0}' Set point to: {1}", new object[]
                            {
                                coolingStat.ZoneName,
                                HeatSetPointObject.PresentValue.ValueFeedback
                            });
                        }
                        coolingStat.SetTemp(HeatSetPointObject.PresentValue.ValueFeedback);

                        if ((debugLevel & DebugLevel.Bri) != 0)
                        {
                            // A trace-only check that reports when the written feedback and the
                            // published value differ.
                            if (HeatSetPointObject.PresentValue.ValueFeedback != HeatSetPointObject.PresentValue.Value)
                            {
                                CrestronConsole.PrintLine("Crestron Home Cooling: '{0}' Set point Fb:'{1}' != Value:'{2}'", new object[]
                                {
                                    coolingStat.ZoneName,
                                    HeatSetPointObject.PresentValue.ValueFeedback,
                                    HeatSetPointObject.PresentValue.Value
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run after ModeObject is assigned.
        /// </summary>
        public void SubscribeHeatingMode()
        {
            ModeObject.BACnetObjectChange += new BACnetEventHandler(this.OnModeChange);
        }

        /// <summary>
        /// The trace labels treat 0 as Frost or Off and anything else as Normal or On. On EventId 4
        /// the raw number is cast to OpMode and passed to SetOpMode.
        /// </summary>
        private void OnModeChange(object sender, BACnetEventArgs args)
        {
            if ((debugLevel & DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Heating))
            {
                CrestronConsole.PrintLine("Crestron Home: Requesting Heating '{0}' Mode to: {1} : {2}", new object[]
                {
                    heatingStat.ZoneName,
                    (ModeObject.PresentValue.ValueFeedback == 0) ? "Frost" : "Normal",
                    args.EventId
                });
            }
            if ((debugLevel & DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Cooling))
            {
                CrestronConsole.PrintLine("Crestron Home: Requesting Cooling '{0}' Mode to: {1} : {2}", new object[]
                {
                    coolingStat.ZoneName,
                    (ModeObject.PresentValue.ValueFeedback == 0) ? "Off" : "On",
                    args.EventId
                });
            }
            if (args.EventId == 4)
            {
                SetOpMode((GenericState.OpMode)Convert.ToInt32(ModeObject.PresentValue.ValueFeedback));
            }
        }

        /// <summary>
        /// Sends device commands based on the move from the current mode to the requested one, then
        /// records the new mode and refreshes the temperature. Asking for the mode already held
        /// sends nothing except for Off. A target of Auto, or an unknown value, only stores the
        /// mode.
        /// </summary>
        public void SetOpMode(GenericState.OpMode mode)
        {
            if ((debugLevel & DebugLevel.Bri) != 0)
            {
                CrestronConsole.PrintLine("BACnet mode from: {0} to {1} (may be ignored)", new object[] { currentMode, mode });
            }
            #region Off
            if (mode == GenericState.OpMode.Off)
            {
                if (heatingStat != null)
                {
                    heatingStat.Off();
                }
                // The identity test stops a dual stat that fills both slots from receiving Off
                // twice.
                if (coolingStat != null && heatingStat != coolingStat)
                {
                    coolingStat.Off();
                }
                // The fan is reported as off even when no stat is attached.
                FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(GenericState.FanSpeed.Off);
            }
            #endregion
            #region Heat
            else if (mode == GenericState.OpMode.Heat)
            {
                switch (currentMode)
                {
                    case GenericState.OpMode.Off:
                        {
                            if (heatingStat != null)
                            {
                                heatingStat.On();
                                heatingStat.Heat();
                                // The setpoint sent is HeatSetPointObject's published Value, the
                                // last figure written by feedback, not the feedback a client
                                // wrote.
                                heatingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                            }
                            break;
                        }
                    case GenericState.OpMode.Cool:
                        {
                            if (heatingStat != null)
                            {
                                heatingStat.On();
                                heatingStat.Heat();
                                heatingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                            }
                            if (coolingStat != null && heatingStat != coolingStat)
                            {
                                coolingStat.Off();
                            }
                            // Leaving Cool or Auto for Heat also reports the fan as off, since the
                            // cooling side has been stopped.
                            FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(GenericState.FanSpeed.Off);
                            break;
                        }
                    case GenericState.OpMode.Auto:
                        {
                            if (heatingStat != null)
                            {
                                heatingStat.On();
                                heatingStat.Heat();
                                heatingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                            }
                            if (coolingStat != null && heatingStat != coolingStat)
                            {
                                coolingStat.Off();
                            }
                            FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(GenericState.FanSpeed.Off);
                            break;
                        }
                }
            }
            #endregion
            #region Cool
            else if (mode == GenericState.OpMode.Cool)
            {
                switch (currentMode)
                {
                    case GenericState.OpMode.Off:
                        {
                            if (coolingStat != null)
                            {
                                coolingStat.On();
                                coolingStat.Cool();
                                coolingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                                // The reported fan speed is copied from the cooling stat once it
                                // has been turned on.
                                FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(coolingStat.FanSpeed);
                            }
                            break;
                        }
                    case GenericState.OpMode.Heat:
                        {
                            // The heating stat is only switched off when it is a separate device,
                            // so a dual stat is not turned off just before it is set to Cool.
                            if (heatingStat != null && heatingStat != coolingStat)
                            {
                                heatingStat.Off();
                            }
                            if (coolingStat != null)
                            {
                                coolingStat.On();
                                coolingStat.Cool();
                                coolingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                                FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(coolingStat.FanSpeed);
                            }
                            break;
                        }
                    case GenericState.OpMode.Auto:
                        {
                            if (heatingStat != null && heatingStat != coolingStat)
                            {
                                heatingStat.Off();
                            }
                            if (coolingStat != null)
                            {
                                coolingStat.On();
                                coolingStat.Cool();
                                coolingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                                FanSpeedObject.PresentValue.Value = GenericState.FanSpeedToCH(coolingStat.FanSpeed);
                            }
                            break;
                        }
                }
            }
            #endregion
            // Recorded only after the switch, which has to see the previous mode. The temperature
            // is refreshed because GetCurrentTemp's source depends on the mode.
            currentMode = mode;
            CurrentTempObject.PresentValue.Value = this.GetCurrentTemp();
        }

        public GenericState.OpMode GetOpMode()
        {
            return currentMode;
        }

        /// <summary>
        /// Reports the demand of the stat that owns the current mode; Auto ORs both stats. Off, or
        /// a mode whose stat is missing, reports false.
        /// </summary>
        public bool IsInDemand()
        {
            if (currentMode == GenericState.OpMode.Heat && heatingStat != null)
            {
                return heatingStat.InDemand;
            }
            if (currentMode == GenericState.OpMode.Cool && coolingStat != null)
            {
                return coolingStat.InDemand;
            }
            if (currentMode == GenericState.OpMode.Auto)
            {
                bool heatingDemand = false;
                bool coolingDemand = false;
                if (heatingStat != null)
                {
                    heatingDemand = heatingStat.InDemand;
                }
                if (coolingStat != null)
                {
                    coolingDemand = coolingStat.InDemand;
                }
                return heatingDemand || coolingDemand;
            }
            return false;
        }

        /// <summary>
        /// Must run after CoolFanSpeedObject is assigned.
        /// </summary>
        public void SubscribeFanSpeed()
        {
            CoolFanSpeedObject.BACnetObjectChange += new BACnetEventHandler(this.OnFanSpeedChange);
        }

        private void OnFanSpeedChange(object sender, BACnetEventArgs args)
        {
            // Fan changes are only applied on EventId 4, with a cooling stat attached and the zone
            // in Cool. The number is converted by CHToFanSpeed.
            if (args.EventId == 4 && coolingStat != null && currentMode == GenericState.OpMode.Cool)
            {
                coolingStat.SetFanSpeed(GenericState.CHToFanSpeed(CoolFanSpeedObject.PresentValue.ValueFeedback));
            }
        }

        public enum StatKind
        {
            Heating,
            Cooling
        }
    }

    /// <summary>
    /// Request that switches the listed zones to cooling, using zoneNames as the value of the COOL
    /// key.
    /// </summary>
    internal sealed class CoolCommand : CommandBase
    {
        public string Response; // msg

        public CoolCommand()
        {
        }

        public override string GetJsonPayload()
        {
            return string.Concat("{\"COOL\": ", JsonConvert.SerializeObject(zoneNames), "}");
        }

        public override void SetJsonPayload(string json)
        {
            this.Response = ParseJsonValue(json);
        }

        public override string ToString()
        {
            return "CmdCool";
        }
    }

    /// <summary>
    /// Request that sends a default cooling temperature for the listed zones.
    /// </summary>
    internal sealed class CoolDefaultCommand : CommandBase
    {
        public string Response; // msg
        private int defaultValue; // temp

        public CoolDefaultCommand()
        {
        }

        public int GetDefaultValue()
        {
            return defaultValue;
        }

        public void SetDefaultValue(int value)
        {
            defaultValue = value;
        }

        public override string GetJsonPayload()
        {
            // Builds a two-element array of the default and the zone list, so a default of 22
            // gives {"COOL_DEFAULT": [22,<zoneNames JSON>]}.
            return string.Concat("{\"COOL_DEFAULT\": [", this.GetDefaultValue(), ",", JsonConvert.SerializeObject(zoneNames), "]}");
        }

        public override void SetJsonPayload(string json)
        {
            Response = this.ParseJsonValue(json);
        }

        public override string ToString()
        {
            return "CmdCoolDefault";
        }
    }

    /// <summary>
    /// Request that sets the cooling temperature of the listed zones.
    /// </summary>
    internal sealed class CoolSetTempCommand : CommandBase
    {
        public string Response; // msg
        private int temperature; // temp

        public CoolSetTempCommand()
        {
        }

        public int GetTemperature()
        {
            return temperature;
        }

        public void SetTemperature(int value)
        {
            temperature = value;
        }

        public override string GetJsonPayload()
        {
            // Same shape as COOL_DEFAULT: a temperature of 24 gives {"SET_COOL_TEMP":
            // [24,<zoneNames JSON>]}.
            return string.Concat("{\"SET_COOL_TEMP\": [", this.GetTemperature(), ",", JsonConvert.SerializeObject(zoneNames), "]}");
        }

        public override void SetJsonPayload(string json)
        {
            Response = this.ParseJsonValue(json);
        }

        public override string ToString()
        {
            return "CmdCoolSetTemp";
        }
    }

    /// <summary>
    /// Asks for engineers data with a fixed payload and only checks that the reply parses as JSON.
    /// </summary>
    internal sealed class EngineersDataCommand : CommandBase
    {
        public string ParseError; // msg
        private HubController hub;

        public EngineersDataCommand(HubController hubController)
        {
            this.hub = hubController;
        }

        public override string GetJsonPayload()
        {
            return "{\"ENGINEERS_DATA\":0}";
        }

        public override void SetJsonPayload(string json)
        {
            try
            {
                // The parsed object is discarded, and a successful parse leaves any earlier
                // ParseError in place.
                JObject.Parse(json);
                return;
            }
            catch (Exception exception)
            {
                // Any parse exception is caught and kept as text in ParseError instead of being
                // thrown.
                this.ParseError = "HeatmiserNeo_CmdEngineersData: Parse Fail - " + exception.Message;
                return;
            }
        }

        public override string ToString()
        {
            return "CmdEngineersData";
        }
    }
}
