/*
 * Builds the JSON request for each Heatmiser command and reads the hub's JSON reply back into the
 * command object. Each class derives from CommandBase: it returns its request from GetJsonPayload
 * and takes the raw reply through SetJsonPayload. Most of them put a single keyword around the
 * Json.NET-serialized zoneNames and store whatever ParseJsonValue extracts from the reply in
 * Response. Values such as temperatures, hold duration or lock digits are read only while the
 * request string is built, so they must be set before GetJsonPayload is called. GetZonesCommand
 * and InfoCommand push what they parse into HubRegistry and into the owning hub's zone and timer
 * objects.
 */
using System;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
   /// <summary>
   /// Sends FIRMWARE for the zones in zoneNames and keeps the extracted reply in Firmware instead
   /// of a Response field.
   /// </summary>
   internal sealed class FirmwareCommand : CommandBase

      {public string Firmware;
      
      
      public FirmwareCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         // The zone list is serialized by Json.NET, so quotes or backslashes inside zone names are
         // escaped, not concatenated raw.
         return "{\"FIRMWARE\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
            Firmware = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdFirmware";
         }
      }



   /// <summary>
   /// Sends SET_FLOOR with the integer given to SetFloorTemp; the value is 0 until it is set.
   /// </summary>
   internal sealed class FloorSetTempCommand : CommandBase
      {private int floorTemp;
      public string Response;

      public int GetFloorTemp()
         {
         return this.floorTemp;
         }
      public void SetFloorTemp(int a)
         {
         this.floorTemp = a;
         }

      public FloorSetTempCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         // The temperature goes in as a bare integer ahead of the zones, so 28 with zoneNames
         // serializing to ["Kitchen"] gives {"SET_FLOOR": [28,["Kitchen"]]}.
         return "{\"SET_FLOOR\": [" + this.GetFloorTemp() +"," + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) +"]}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdFloorSetTemp";
         }
      }



   /// <summary>
   /// Sends FROST_OFF for the zone list and stores the extracted reply in Response.
   /// </summary>
   internal sealed class FrostOffCommand : CommandBase

      {public string Response;
      
      
      public FrostOffCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"FROST_OFF\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdFrostOff";
         }
      }



   /// <summary>
   /// Sends FROST_ON for the zone list and stores the extracted reply in Response.
   /// </summary>
   internal sealed class FrostOnCommand : CommandBase

      {public string Response;
      
      
      public FrostOnCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"FROST_ON\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdFrostOn";
         }
      }



   /// <summary>
   /// Sends SET_FROST with the integer given to SetFrostTemp, placed before the zone list in the
   /// same way as SET_FLOOR.
   /// </summary>
   internal sealed class FrostSetTempCommand : CommandBase
      {private int frostTemp;
      public string Response;

      public int GetFrostTemp()
         {
         return this.frostTemp;
         }
      public void SetFrostTemp(int a)
         {
         this.frostTemp = a;
         }

      public FrostSetTempCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"SET_FROST\": [" + this.GetFrostTemp() +"," + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) +"]}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdFrostSetTemp";
         }
      }



   /// <summary>
   /// Asks the hub for its zone list. It sends no zone names and needs the owning HubController so
   /// that every zone it finds is registered under that hub's name.
   /// </summary>
   internal sealed class GetZonesCommand : CommandBase
   {
      HubController Hub;

      public GetZonesCommand(HubController _hub) : base()
      {         
         Hub = _hub;
      }

      public override string GetJsonPayload()
      {
	      return "{\"GET_ZONES\":0}";
      }
      
      public override void SetJsonPayload(string r)
      {
         // JObject.Parse throws on malformed text or a non-object reply, and nothing in this
         // method catches it, so the exception reaches the caller before any zone is registered.
         var p = Newtonsoft.Json.Linq.JObject.Parse(r);
       
         ErrorLog.Notice("HeatmiserNeo Querying Zones for Hub:{0}", Hub.GetHubName());

         ErrorLog.Notice("HeatmiserNeo - BEWARE OF ZONE NAMES WITH TRAILING SPACES", Hub.GetHubName());

         // Each top-level property name in the reply is taken as one zone name exactly as sent,
         // trailing spaces included, and the property values are not read.
         foreach (var x in p)
         {
            ErrorLog.Notice("HeatmiserNeo - Hub:{0} Device:'{1}'", Hub.GetHubName(), x.Key);
            HubRegistry.RegisterZone(Hub.GetHubName(), x.Key);
         }
      }
      
      public override string ToString()
      {
	      return "CmdGetZones";
      }
}



   /// <summary>
   /// Sends HEAT for the zone list and stores the extracted reply in Response.
   /// </summary>
   internal sealed class HeatCommand : CommandBase

      {public string Response;
      
      
      public HeatCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"HEAT\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdHeat";
         }
      }



   /// <summary>
   /// Holds zones at a temperature for a set duration. Temperature, hours and minutes stay 0 until
   /// their setters are called.
   /// </summary>
   internal sealed class HoldCommand : CommandBase
   {
      
      private int tempHold;
      private int toHours;
      private int toMinutes;
      public string Response;

      public int GetHoldTemp()
      {
         return tempHold;
      }
      public void SetHoldTemp(int a)
      {
         tempHold = a;
      }
      public int GetHoldHours()
      {
         return toHours;
      }
      public void SetHoldHours(int a)
      {
         toHours = a;
      }
      public int GetHoldMinutes()
      {
         return this.toMinutes;
      }
      public void SetHoldMinutes(int a)
      {
         this.toMinutes = a;
      }


         
      public HoldCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         // With temperature 22, 1 hour and 30 minutes this gives
         // {"HOLD":[{"temp":22,"id":"Crestron","hours":1,"minutes":30},<zones>]}, and the id is
         // always the fixed text Crestron.
         return "{\"HOLD\":[{\"temp\":" + this.GetHoldTemp() + ",\"id\":\"Crestron\",\"hours\":" + this.GetHoldHours() + ",\"minutes\":" + this.GetHoldMinutes() + "}," + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "]}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r);
      }

      public override string ToString()
         {
         return "CmdHold";
         }
      }



   /// <summary>
   /// Starts holiday mode for the number of days passed to the constructor. The reply is read by
   /// hand here, not through ParseJsonValue.
   /// </summary>
   internal sealed class HolidayCommand : CommandBase

      {
      
      private ushort numDays;
      public string Response;
      
      public string StartTime;
      public string EndTime;
      
      public ushort GetDays()
         {
         return this.numDays;
         }
      public void SetDays(ushort a)
         {
         this.numDays = a;
         }

      public HolidayCommand(ushort a) : base()
         {
         SetDays(a);
         }

      public override string GetJsonPayload()
      {
            // The start and end times are recomputed from local time each time the payload is
            // built, so the window begins when the request is made, and StartTime and EndTime keep
            // the last values sent.
            var datetimebefore = DateTime.Now;
            // HHmmssddMMyyyy gives 14 digits: hours, minutes, seconds, day, month and then the
            // four-digit year.
            StartTime = datetimebefore.ToString("HHmmssddMMyyyy");
            // AddDays rolls over month and year boundaries, and zero days makes the end equal to
            // the start.
            EndTime = datetimebefore.AddDays(GetDays()).ToString("HHmmssddMMyyyy");
            
            // HOLIDAY carries only the two time stamps and no zone list.
            return "{\"HOLIDAY\":[\""+ StartTime + "\",\"" + EndTime + "\"]}";            
      }
      
      public override void SetJsonPayload(string r)
      {
         // Any parse or conversion exception is caught below and turned into a text message in
         // Response, so a failure shows only through Response.
         try
         {
            var p = new Newtonsoft.Json.Linq.JObject();
            p = Newtonsoft.Json.Linq.JObject.Parse(r);
         
            // If the reply has several properties, Response keeps only the last one's value, and
            // an empty object leaves Response unchanged.
            foreach (var x in p)
            {
               var jtok = x.Value;
               Response = jtok.Value<string>();
            }
         }
         catch(Exception ex)
         {
            Response =($"HeatmiserNeo_CmdHoliday Parse Fail: {ex.Message}");
         }
      }

      public override string ToString()
         {
         return "CmdHoliday";
         }
      }



   /// <summary>
   /// Sends CANCEL_HOLIDAY with no zone list and reads the reply the same way as HolidayCommand,
   /// keeping the last property's value or a failure message in Response.
   /// </summary>
   internal sealed class HolidayCancelCommand : CommandBase

      {
      public String Response;

      public HolidayCancelCommand() : base()
         {}

      public override string GetJsonPayload()
      {
	      return "{\"CANCEL_HOLIDAY\": 0}";
      }

      public override void SetJsonPayload(string r)
      {         
         try
         {
            var p = new Newtonsoft.Json.Linq.JObject();
            p = Newtonsoft.Json.Linq.JObject.Parse(r);

            foreach (var x in p)
            {
               var jtok = x.Value;
               Response = jtok.Value<string>();
            }
         }
         catch (Exception ex)
         {
            Response =($"HeatmiserNeo_CmdHolidayCancel: Parse Fail - {ex.Message}");
         }
      }

      public override string ToString()
         {
         return "CmdHolidayCancel";
         }
      }



   /// <summary>
   /// Sends HOURS_RUN for the zone list.
   /// </summary>
   internal sealed class HoursRunCommand : CommandBase

      {public string Response;
      
      
      public HoursRunCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"HOURS_RUN\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
      }

      public override string ToString()
         {
         return "CmdHoursRun";
         }
      }



   /// <summary>
   /// Polls INFO and copies each device's live status into the matching zone object and timer
   /// object held by the owning hub.
   /// </summary>
   internal sealed class InfoCommand : CommandBase
   {
      public string Response;
      HubController Hub;
      
      public InfoCommand(HubController _hub) : base()
      {
         Hub = _hub;
      }

      public override string GetJsonPayload()
      {
	      return "{\"INFO\":0}";
      }
      
      public override void SetJsonPayload(string r)
      {
         var p = new Newtonsoft.Json.Linq.JObject();
         // A reply that is not valid JSON stops here, with the message in Response and every zone
         // left untouched.
         try
         {
            p = Newtonsoft.Json.Linq.JObject.Parse(r);
         }
         catch (Exception ex)
         {
            Response = $"HeatmiserNeo_CmdInfo: Parse Fail - {ex.Message}";
            return;
         }
            
         // One try covers the whole device loop. A missing or wrongly typed field in one device
         // ends the loop there: devices already handled keep their updates, later ones get none,
         // and Response holds the message.
         try
         {
            foreach (var a in p["devices"])
            {
               // The same device name is looked up both as a zone and as a timer. Either lookup
               // may return null, and each object is updated only if it was found.
               var obj = Hub.GetZone(a["device"].Value<string>());
               var objTimer = Hub.GetStat(a["device"].Value<string>());
               
               if (obj != null)
               {
                  obj.SetRegistered(true);
                  // Math.Round on decimal rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                  obj.SetVersionNumber((ushort)Math.Round(a["VERSION_NUMBER"].Value<decimal>()));

                  // HOLD_TIME is split on the colon as H:MM, so 1:30 gives hours 1 and minutes 30.
                  // Text of any other shape leaves the previous hold hours and minutes in place.
                  var hold = a["HOLD_TIME"].Value<string>().Split(':');
                  if (hold.Length == 2)
                  {
                     obj.SetHoldTimeHr((ushort)Convert.ToInt32(hold[0]));
                     obj.SetHoldTimeMin((ushort)Convert.ToInt32(hold[1]));
                  }

                  // The hold flag comes from the stored hold time, not from the reply directly, so
                  // after a HOLD_TIME of the wrong shape it reflects the older values.
                  if (obj.GetHoldTimeHr() == 0 && obj.GetHoldTimeMin() == 0)
                  {
                     obj.SetHold(0);
                  }
                  else
                  {
                     obj.SetHold(1);
                  }
                  
                  obj.SetHolidayDays((ushort)a["HOLIDAY_DAYS"].Value<decimal>());
                  // Temperatures are multiplied by 10 and truncated to ushort, so 21.5 is stored
                  // as 215 and 21.57 also as 215.
                  obj.SetTemperature((ushort)(a["CURRENT_TEMPERATURE"].Value<double>() * 10));
                  obj.SetSetPoint((ushort)(a["CURRENT_SET_TEMPERATURE"].Value<double>() * 10));
                  obj.SetFloorTemperature((ushort)(a["CURRENT_FLOOR_TEMPERATURE"].Value<decimal>() * 10));
                  obj.SetCoolingTemperature((ushort)(a["COOLING_TEMPERATURE_IN_WHOLE_DEGREES"].Value<decimal>() * 10));
                  // COUNT_DOWN_TIME follows the same H:MM rule as HOLD_TIME and keeps its previous
                  // values when the shape differs.
                  var countdown = a["COUNT_DOWN_TIME"].Value<string>().Split(':');
                  if (countdown.Length == 2)
                  {
                     obj.SetCountdownTimeHr((ushort)Convert.ToInt32(countdown[0]));
                     obj.SetCountdownTimeMin((ushort)Convert.ToInt32(countdown[1]));
                  }
                  obj.SetSetCountdownTime((ushort)a["SET_COUNTDOWN_TIME"].Value<decimal>());
                  obj.SetLockPin((ushort)a["LOCK_PIN_NUMBER"].Value<decimal>());
                  obj.SetWriteCount((ushort)a["WRITE_COUNT"].Value<decimal>());
                  obj.SetOutputDelay((ushort)a["OUTPUT_DELAY"].Value<decimal>());
                  obj.SetModulationLevel((ushort)a["MODULATION_LEVEL"].Value<decimal>());
                  obj.SetHumidity((ushort)a["HUMIDITY"].Value<decimal>());
                  // CURRENT_FLOOR_TEMPERATURE feeds both this setter and SetFloorTemperature
                  // above, with the same times-10 scaling.
                  obj.SetCurrentFloorTemperature((ushort)(a["CURRENT_FLOOR_TEMPERATURE"].Value<decimal>() * 10));
                  // PREHEAT_TIME uses the same H:MM split, and any other shape leaves the preheat
                  // hours and minutes unchanged.
                  var preheat = a["PREHEAT_TIME"].Value<string>().Split(':');
                  if (preheat.Length == 2)
                  {
                     obj.SetPreheatHr((ushort)Convert.ToInt32(preheat[0]));
                     obj.SetPreheatMin((ushort)Convert.ToInt32(preheat[1]));
                  }
                  obj.SetMinTemperature((ushort)(a["MIN_TEMPERATURE"].Value<decimal>() * 10));
                  obj.SetMaxTemperature((ushort)(a["MAX_TEMPERATURE"].Value<decimal>() * 10));
                  obj.SetDeviceType((ushort)a["DEVICE_TYPE"].Value<decimal>());
                  obj.SetSensorType(a["SENSOR_SELECTION"].Value<string>());
                  obj.SetProgramMode(a["PROGRAM_MODE"].Value<string>());
                  // Each flag compares the field's text with True exactly, so any other text gives
                  // 0.
                  obj.SetTimeClockOverrideBit((ushort)(a["TIME_CLOCK_OVERIDE_BIT"].Value<string>() == "True"? 1:0));
                  obj.SetAwayFlag((ushort)(a["AWAY"].Value<string>() == "True" ? 1 : 0));
                  obj.SetHolidayFlag((ushort)(a["HOLIDAY"].Value<string>() == "True" ? 1 : 0));
                  obj.SetLockedFlag((ushort)(a["LOCK"].Value<string>() == "True" ? 1 : 0));
                  obj.SetTempFormat((ushort)(a["TEMPERATURE_FORMAT"].Value<string>() == "True" ? 1 : 0));
                  obj.SetHoldTemperature((ushort)(a["HOLD_TEMPERATURE"].Value<decimal>() * 10));
                  var mode = "";
                  // STAT_MODE is walked as an object and only its last property name is kept. The
                  // two mode flags then test that name for THERMOSTAT or TIMECLOCK, and both are 0
                  // for any other name or an empty object.
                  foreach (JToken prop in a["STAT_MODE"])
                  {
                     var property = (JProperty)prop;
                     mode =  property.Name.ToString();
                  }
                  obj.SetIsThermostat((ushort)(mode == "THERMOSTAT" ? 1 : 0));
                  obj.SetIsTimeClock((ushort)(mode == "TIMECLOCK" ? 1 : 0));
                  obj.SetHeatingFlag((ushort)(a["HEATING"].Value<string>() == "True" ? 1 : 0));
                  obj.SetCoolingFlag((ushort)(a["COOLING"].Value<string>() == "True" ? 1 : 0));
                  obj.SetFrostFlag((ushort)(a["STANDBY"].Value<string>() == "True" ? 1 : 0));
                  obj.SetOfflineFlag((ushort)(a["OFFLINE"].Value<string>() == "True" ? 1 : 0));

                  // The local time stamp records when this zone last received INFO feedback.
                  obj.SetLastMessage("Feedback Updated : " + System.DateTime.Now.ToString("dd/MM/yyy HH:mm:ss"));
                  
               }
               if (objTimer != null)
               {
                  // A TIMER value of 1 sets the primary state on and the secondary off, and any
                  // other value swaps them, so exactly one of the two is 1.
                  if ((ushort)a["TIMER"].Value<decimal>() == 1)
                  {
                     objTimer.SetPrimaryState(1);
                     objTimer.SetSecondaryState(0);
                  }
                  else
                  {
                     objTimer.SetPrimaryState(0);
                     objTimer.SetSecondaryState(1);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            Response = $"HeatmiserNeo_CmdInfo: Value Fail - {ex.Message}";
         }                           
      }      
      public override string ToString()
      {
	      return "CmdInfo";
      }
         
   }
      


   /// <summary>
   /// Locks zones with a four-digit pin, one field per digit; each digit is 0 until set.
   /// </summary>
   internal sealed class LockCommand : CommandBase

      {
      
      private ushort code1;
      private ushort code2;
      private ushort code3;
      private ushort code4;
      public string Response;
      
      public ushort GetCode1()
         {
         return this.code1;
         }
      public void SetCode1(ushort a)
         {
         this.code1 = a;
         }
      public ushort GetCode2()
         {
         return this.code2;
         }
      public void SetCode2(ushort a)
         {
         this.code2 = a;
         }
      public ushort GetCode3()
         {
         return this.code3;
         }
      public void SetCode3(ushort a)
         {
         this.code3 = a;
         }
      public ushort GetCode4()
      {
         return this.code4;
      }
      public void SetCode4(ushort a)
      {
         this.code4 = a;
      }



      public LockCommand() : base()
         {}

      public override string GetJsonPayload()
      {
	      // The digits form a nested array before the zone list, so 1, 2, 3, 4 gives {"LOCK":
	      // [[1,2,3,4],<zones>]}.
	      return "{\"LOCK\": [[" + GetCode1() + "," + GetCode2() + "," + GetCode3() + "," + GetCode4() + "]," + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "]}";
      }
      
      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdLock";
         }
      }



   /// <summary>
   /// Sends MANUAL_OFF for the zone list and stores the extracted reply in Response.
   /// </summary>
   internal sealed class ManualOffCommand : CommandBase

      {public string Response;
      
      
      public ManualOffCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"MANUAL_OFF\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdManualOff";
         }
      }



   /// <summary>
   /// Sends MANUAL_ON for the zone list and stores the extracted reply in Response.
   /// </summary>
   internal sealed class ManualOnCommand : CommandBase

      {public string Response;
      
      
      public ManualOnCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"MANUAL_ON\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r); 
      }

      public override string ToString()
         {
         return "CmdManualOn";
         }
      }



   /// <summary>
   /// Sends SET_PREHEAT with the integer given to SetPreheatTemp, placed before the zone list.
   /// </summary>
   internal sealed class PreheatSetTempCommand : CommandBase
      {private int preheatTemp;
      public string Response;

      public int GetPreheatTemp()
         {
         return this.preheatTemp;
         }
      public void SetPreheatTemp(int a)
         {
         this.preheatTemp = a;
         }

      public PreheatSetTempCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"SET_PREHEAT\": [" + this.GetPreheatTemp() +"," + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) +"]}";
      }

      public override void SetJsonPayload(string r)
      {
            Response = ParseJsonValue(r);
      }

      public override string ToString()
         {
         return "CmdPreheatSetTemp";
         }
      }



   /// <summary>
   /// Sends READ_COMFORT_LEVELS for the zone list.
   /// </summary>
   internal sealed class ReadComfortCommand : CommandBase

      {public string Response;
      
      
      public ReadComfortCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"READ_COMFORT_LEVELS\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
      }

      public override string ToString()
         {
         return "CmdReadComfort";
         }
      }



   /// <summary>
   /// Sends READ_TIMECLOCK for the zone list.
   /// </summary>
   internal sealed class ReadTimeclockCommand : CommandBase

      {public string Response;
      
      
      public ReadTimeclockCommand() : base()
         {}

      public override string GetJsonPayload()
      {
         return "{\"READ_TIMECLOCK\": " + Newtonsoft.Json.JsonConvert.SerializeObject(zoneNames) + "}";
      }

      public override void SetJsonPayload(string r)
      {
      }

      public override string ToString()
         {
         return "CmdReadTimeclock";
         }
      }


}
