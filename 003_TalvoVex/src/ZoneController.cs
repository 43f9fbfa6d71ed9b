using System;

namespace seldaLor
{
    internal sealed class BridgeLogger : Zenvatix.SimplSharpPro.CrestronHomeBridge.ILogger
    {
        public BridgeLogger()
        {
        }

        public void Log(Zenvatix.SimplSharpPro.CrestronHomeBridge.LogSeverity severity, string message, params object[] args)
        {
            Zenvatix.SimplSharpPro.CrestronHomeBridge.LogSeverity d = severity;
            if (d == Zenvatix.SimplSharpPro.CrestronHomeBridge.LogSeverity.Notice)
            {
                Crestron.SimplSharp.ErrorLog.Notice(message, args);
            }
            else if (d == Zenvatix.SimplSharpPro.CrestronHomeBridge.LogSeverity.Warning)
            {
                Crestron.SimplSharp.ErrorLog.Warn(message, args);
            }
            else if (d == Zenvatix.SimplSharpPro.CrestronHomeBridge.LogSeverity.Error)
            {
                Crestron.SimplSharp.ErrorLog.Error(message, args);
            }
            else
            {
                object[] objArray = new object[] { "Unhandled Severity: ", null, null, null };
                objArray[1] = severity;
                objArray[2] = ": ";
                objArray[3] = message;
                string str = string.Concat(objArray);
                Crestron.SimplSharp.ErrorLog.Error(str, args);
            }
        }
    }

    internal sealed class AwayOnCommand : CommandBase
    {
        public string Response; // msg

        public AwayOnCommand()
        {
        }

        public override string GetJsonPayload()
        {
            return string.Concat("{\"AWAY_ON\": ", Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames), "}");
        }

        public override void SetJsonPayload(string json)
        {
            this.Response = ParseJsonValue(json);
        }

        public override string ToString()
        {
            return "CmdAwayOn";
        }
    }

    internal sealed class ZoneController
    {
        private Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel debugLevel;
        private IHeatingThermostat heatingStat;
        private ICoolingThermostat coolingStat;
        public Crestron.SimplSharpPro.BACnetHostAnalogInputObject CurrentTempObject;
        public Crestron.SimplSharpPro.BACnetHostAnalogValueObject HeatSetPointObject;
        public Crestron.SimplSharpPro.BACnetHostAnalogValueObject ModeObject;
        public Crestron.SimplSharpPro.BACnetHostAnalogInputObject DemandObject;
        public Crestron.SimplSharpPro.BACnetHostAnalogValueObject CoolFanSpeedObject;
        public Crestron.SimplSharpPro.BACnetHostAnalogInputObject FanSpeedObject;

        private Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode currentMode = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off;
        private uint heatingZoneId;
        private uint coolingZoneId;

        public ZoneController(uint coolingId, uint heatingId)
        {
            SetCoolingZoneId(coolingId);
            SetHeatingZoneId(heatingId);
        }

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

        public bool IsStatPresent(ZoneController.StatKind kind)
        {
            ZoneController.StatKind obj = kind;
            if (obj == ZoneController.StatKind.Heating)
            {
                return heatingStat != null;
            }
            if (obj != ZoneController.StatKind.Cooling)
            {
                return false;
            }
            return coolingStat != null;
        }

        public void SetDebugLevel(string statCode, Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel level)
        {
            if (heatingStat != null && heatingStat.StatCode.ToLower() == statCode)
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Setting Debug for Heating '{0}' to '{1}'", new object[] { this.GetZoneName(), level });
                debugLevel = level;
                heatingStat.Debug = level;
            }
            if (coolingStat != null && coolingStat.StatCode.ToLower() == statCode)
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Setting Debug for Cooling '{0}' to '{1}'", new object[] { this.GetZoneName(), level });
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

        public void AttachLegacyStat(Thermostat2 stat)
        {
            heatingStat = stat;
            stat.AddFeedbackHandler(new Thermostat2.LegacyStatFeedbackHandler(this.OnLegacyStatFeedback));
        }

        public void AttachZentiumStat(Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign.ZentiumStat stat)
        {
            if (stat.ForHeating)
            {
                heatingStat = stat;
                heatingStat.OnFeedback += new Zenvatix.SimplSharpPro.CrestronHomeBridge.ZoneUpdateDelegate(this.OnZentiumUpdate);
            }
            if (stat.ForCooling)
            {
                coolingStat = stat;
                coolingStat.OnFeedback += new Zenvatix.SimplSharpPro.CrestronHomeBridge.ZoneUpdateDelegate(this.OnZentiumUpdate);
            }
        }

        public void AttachCoolMasterStat(Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster.CoolMasterStat stat)
        {
            coolingStat = stat;
            coolingStat.OnFeedback += new Zenvatix.SimplSharpPro.CrestronHomeBridge.ZoneUpdateDelegate(this.OnCoolMasterUpdate);
        }

        private uint GetCurrentTemp()
        {
            if (heatingStat != null)
            {
                if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off)
                {
                    return (uint)(heatingStat.CurrentTemp * 10);
                }
            }
            if (coolingStat != null)
            {
                if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off)
                {
                    return (uint)(coolingStat.CurrentTemp * 10);
                }
            }
            return 0;
        }

        private void OnCoolMasterUpdate(Zenvatix.SimplSharpPro.CrestronHomeBridge.ZoneUpdateInfo info)
        {
            CurrentTempObject.PresentValue.Value = GetCurrentTemp();

            if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool)
            {
                if (info.IsOn.Value == false)
                {
                    ModeObject.PresentValue.Value = 0;
                    SetOpMode(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off);
                }
                else
                {
                    HeatSetPointObject.PresentValue.Value = (uint)info.SetPoint.Value;
                    DemandObject.PresentValue.Value = Convert.ToUInt32((info.Demand.Value == true ? 2 : 0));
                    FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(info.FanSpeed.Value);
                }
            }
            else
            {
                if (info.IsOn.Value == true)
                {
                    ModeObject.PresentValue.Value = 2;
                    SetOpMode(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool);

                    HeatSetPointObject.PresentValue.Value = (uint)info.SetPoint.Value;
                    DemandObject.PresentValue.Value = Convert.ToUInt32((info.Demand.Value == true ? 2 : 0));
                    FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(info.FanSpeed.Value);
                }
            }
        }

        private void OnLegacyStatFeedback(object sender, EventArgs args)
        {
            FeedbackArgs feedback = sender as FeedbackArgs;
            string str;

            if ((str = feedback.GetName()) != null)
            {
                if (str == "TEMP")
                {
                    CurrentTempObject.PresentValue.Value = this.GetCurrentTemp();
                    return;
                }
                else if (str == "SETPOINT")
                {
                    if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                    {
                        Crestron.SimplSharp.CrestronConsole.PrintLine("Stat: '{0}' assigning BACnet setpoint '{1}'", new object[]
                        {
                            heatingStat.ZoneName,
                            heatingStat.SetPoint
                        });
                    }
                    if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat)
                    {
                        HeatSetPointObject.PresentValue.Value = (uint)heatingStat.SetPoint;
                    }
                    return;
                }
                else if (str == "FROST")
                {
                    if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat)
                    {
                        currentMode = ((((Thermostat2)heatingStat).GetFrostFlag() == 1) ? Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off : Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat);
                        ModeObject.PresentValue.Value = Convert.ToUInt32(currentMode);
                    }
                    else if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool && ((Thermostat2)heatingStat).GetFrostFlag() == 0)
                    {
                        ModeObject.PresentValue.Value = 1;
                        SetOpMode(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat);
                    }
                    return;
                }
                else if (str != "HEATING" && str != "COOLING")
                {
                    return;
                }
                ushort num = 0;
                if (((Thermostat2)heatingStat).GetHeatingFlag() > 0)
                {
                    num = 1;
                }
                else if (((Thermostat2)heatingStat).GetCoolingFlag() > 0)
                {
                    num = 2;
                }
                if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat)
                {
                    DemandObject.PresentValue.Value = Convert.ToUInt32(num);
                    return;
                }
            }
        }

        private void OnZentiumUpdate(Zenvatix.SimplSharpPro.CrestronHomeBridge.ZoneUpdateInfo info)
        {
            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Zentium Update: '{0}' ", new object[] { this.GetZoneName() });
            }
            if (info.OpMode.HasValue)
            {
                if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                {
                    Crestron.SimplSharp.CrestronConsole.PrintLine(" -- Mode  : '{0}' ", new object[] { info.OpMode.Value });
                }
                currentMode = info.OpMode.Value;
                ModeObject.PresentValue.Value = Convert.ToUInt32(currentMode);
                SetOpMode(currentMode);
            }

            if (info.Demand.HasValue)
            {
                if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                {
                    Crestron.SimplSharp.CrestronConsole.PrintLine(" -- Demand: '{0}' ", new object[] { info.Demand });
                }

                ushort num = 0;
                if (info.Demand.Value == true)
                {
                    switch (currentMode)
                    {
                        case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off:
                            break;
                        case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Auto:
                            var stat = (Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign.ZentiumStat)heatingStat;
                            if (stat.Demand == Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign.ZentiumBusClient.ZentiumDemand.Heating)
                            {
                                num = 1;
                            }
                            else if (stat.Demand == Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign.ZentiumBusClient.ZentiumDemand.Cooling)
                            {
                                num = 2;
                            }
                            break;
                        case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat:
                            num = 1;
                            break;
                        case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool:
                            num = 2;
                            break;
                    }
                }
                DemandObject.PresentValue.Value = Convert.ToUInt32(num);
            }

            if (info.FanSpeed.HasValue)
            {
                if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                {
                    Crestron.SimplSharp.CrestronConsole.PrintLine(" -- Fan Sp: '{0}' ", new object[] { info.FanSpeed });
                }
                FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(info.FanSpeed.Value);
            }

            if (info.CurrentTemp.HasValue)
            {
                if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                {
                    Crestron.SimplSharp.CrestronConsole.PrintLine(" -- Temp  : '{0}' ", new object[] { info.CurrentTemp });
                }
                CurrentTempObject.PresentValue.Value = GetCurrentTemp();
            }

            if (info.SetPoint.HasValue)
            {
                if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                {
                    Crestron.SimplSharp.CrestronConsole.PrintLine(" -- Set Pt: '{0}' ", new object[] { info.SetPoint });
                }
                if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat)
                {
                    HeatSetPointObject.PresentValue.Value = (uint)heatingStat.SetPoint;
                }
                else if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool)
                {
                    HeatSetPointObject.PresentValue.Value = (uint)coolingStat.SetPoint;
                }
            }
        }

        public void SubscribeHeatingSetPoint()
        {
            HeatSetPointObject.BACnetObjectChange += new Crestron.SimplSharpPro.BACnetEventHandler(this.OnSetPointChange);
        }

        private void OnSetPointChange(object sender, Crestron.SimplSharpPro.BACnetEventArgs args)
        {
            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Heating))
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home: Requesting Heating '{0}' Set point to: {1} : {2}, {3}", new object[]
                {
                    heatingStat.ZoneName,
                    HeatSetPointObject.PresentValue.ValueFeedback * 10,
                    args.EventId,
                    currentMode
                });
            }
            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Cooling))
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home: Requesting Cooling '{0}' Set point to: {1} : {2}, {3}", new object[]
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
                    if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off || currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat)
                    {
                        if (HeatSetPointObject.PresentValue.ValueFeedback != (ushort)heatingStat.SetPoint && HeatSetPointObject.PresentValue.ValueFeedback > 0)
                        {
                            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                            {
                                Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home Heating: Setting '{0}' Set point to: {1}", new object[]
                                {
                                    heatingStat.ZoneName,
                                    HeatSetPointObject.PresentValue.ValueFeedback
                                });
                            }
                            heatingStat.SetTemp(HeatSetPointObject.PresentValue.ValueFeedback);
                        }
                    }
                }
                if (coolingStat != null && currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool)
                {
                    if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                    {
                        Crestron.SimplSharp.CrestronConsole.PrintLine("CoolMaster: Bacnet Value '{0}', Ref Set point '{1}'", new object[]
                        {
                            HeatSetPointObject.PresentValue.ValueFeedback,
                            coolingStat.SetPoint
                        });
                    }
                    if (HeatSetPointObject.PresentValue.ValueFeedback != (ushort)coolingStat.SetPoint && HeatSetPointObject.PresentValue.ValueFeedback > 0)
                    {
                        if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                        {
                            Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home Cooling: Setting '{0}' Set point to: {1}", new object[]
                            {
                                coolingStat.ZoneName,
                                HeatSetPointObject.PresentValue.ValueFeedback
                            });
                        }
                        coolingStat.SetTemp(HeatSetPointObject.PresentValue.ValueFeedback);

                        if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
                        {
                            if (HeatSetPointObject.PresentValue.ValueFeedback != HeatSetPointObject.PresentValue.Value)
                            {
                                Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home Cooling: '{0}' Set point Fb:'{1}' != Value:'{2}'", new object[]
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

        public void SubscribeHeatingMode()
        {
            ModeObject.BACnetObjectChange += new Crestron.SimplSharpPro.BACnetEventHandler(this.OnModeChange);
        }

        private void OnModeChange(object sender, Crestron.SimplSharpPro.BACnetEventArgs args)
        {
            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Heating))
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home: Requesting Heating '{0}' Mode to: {1} : {2}", new object[]
                {
                    heatingStat.ZoneName,
                    (ModeObject.PresentValue.ValueFeedback == 0) ? "Frost" : "Normal",
                    args.EventId
                });
            }
            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0 && this.IsStatPresent(ZoneController.StatKind.Cooling))
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("Crestron Home: Requesting Cooling '{0}' Mode to: {1} : {2}", new object[]
                {
                    coolingStat.ZoneName,
                    (ModeObject.PresentValue.ValueFeedback == 0) ? "Off" : "On",
                    args.EventId
                });
            }
            if (args.EventId == 4)
            {
                SetOpMode((Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode)Convert.ToInt32(ModeObject.PresentValue.ValueFeedback));
            }
        }

        public void SetOpMode(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode mode)
        {
            if ((debugLevel & Zenvatix.SimplSharpPro.CrestronHomeBridge.DebugLevel.Bri) != 0)
            {
                Crestron.SimplSharp.CrestronConsole.PrintLine("BACnet mode from: {0} to {1} (may be ignored)", new object[] { currentMode, mode });
            }
            Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode opMode = mode;

            #region Off
            if (opMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off)
            {
                if (heatingStat != null)
                {
                    heatingStat.Off();
                }
                if (coolingStat != null && heatingStat != coolingStat)
                {
                    coolingStat.Off();
                }
                FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeed.Off);
            }
            #endregion
            #region Heat
            else if (opMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat)
            {
                switch (currentMode)
                {
                    case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off:
                        {
                            if (heatingStat != null)
                            {
                                heatingStat.On();
                                heatingStat.Heat();
                                heatingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                            }
                            break;
                        }
                    case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool:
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
                            FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeed.Off);
                            break;
                        }
                    case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Auto:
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
                            FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeed.Off);
                            break;
                        }
                }
            }
            #endregion
            #region Cool
            else if (opMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool)
            {
                switch (currentMode)
                {
                    case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Off:
                        {
                            if (coolingStat != null)
                            {
                                coolingStat.On();
                                coolingStat.Cool();
                                coolingStat.SetTemp(HeatSetPointObject.PresentValue.Value);
                                FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(coolingStat.FanSpeed);
                            }
                            break;
                        }
                    case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat:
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
                                FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(coolingStat.FanSpeed);
                            }
                            break;
                        }
                    case Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Auto:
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
                                FanSpeedObject.PresentValue.Value = Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.FanSpeedToCH(coolingStat.FanSpeed);
                            }
                            break;
                        }
                }
            }
            #endregion
            currentMode = mode;
            CurrentTempObject.PresentValue.Value = this.GetCurrentTemp();
        }

        public Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode GetOpMode()
        {
            return currentMode;
        }

        public bool IsInDemand()
        {
            if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Heat && heatingStat != null)
            {
                return heatingStat.InDemand;
            }
            if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool && coolingStat != null)
            {
                return coolingStat.InDemand;
            }
            if (currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Auto)
            {
                bool flag = false;
                bool flag2 = false;
                if (heatingStat != null)
                {
                    flag = heatingStat.InDemand;
                }
                if (coolingStat != null)
                {
                    flag2 = coolingStat.InDemand;
                }
                return flag || flag2;
            }
            return false;
        }

        public void SubscribeFanSpeed()
        {
            CoolFanSpeedObject.BACnetObjectChange += new Crestron.SimplSharpPro.BACnetEventHandler(this.OnFanSpeedChange);
        }

        private void OnFanSpeedChange(object sender, Crestron.SimplSharpPro.BACnetEventArgs args)
        {
            if (args.EventId == 4 && coolingStat != null && currentMode == Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.OpMode.Cool)
            {
                coolingStat.SetFanSpeed(Zenvatix.SimplSharpPro.CrestronHomeBridge.GenericState.CHToFanSpeed(CoolFanSpeedObject.PresentValue.ValueFeedback));
            }
        }

        #region Nested type: StatKind
        public enum StatKind
        {
            Heating,
            Cooling
        }
        #endregion
    }

    internal sealed class CoolCommand : CommandBase
    {
        public string Response; // msg

        public CoolCommand()
        {
        }

        public override string GetJsonPayload()
        {
            return string.Concat("{\"COOL\": ", Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames), "}");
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
            return string.Concat("{\"COOL_DEFAULT\": [", this.GetDefaultValue(), ",", Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames), "]}");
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
            return string.Concat("{\"SET_COOL_TEMP\": [", this.GetTemperature(), ",", Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames), "]}");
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
                Newtonsoft.Json.Linq.JObject.Parse(json);
                return;
            }
            catch (Exception exception)
            {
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
