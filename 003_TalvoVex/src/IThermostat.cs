/*
 * Contracts for thermostat zones: a base interface with set-point, on/off, current temperature,
 * demand and a feedback callback, extended by heating units with Heat and by cooling units with
 * Cool and fan speed.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
	internal interface IThermostat
      {ZoneUpdateDelegate OnFeedback{get;set;}

		string ZoneName { get; set; }
		double SetPoint { get; set; }
		double CurrentTemp {get;}
		void SetTemp(double a);
		void On();
		void Off();
		string StatCode {get;}
		DebugLevel Debug { get; set; }
		bool InDemand { get;}
		}

	internal interface IHeatingThermostat : IThermostat
		{void Heat();
	}

	internal interface ICoolingThermostat : IThermostat
      {void Cool();

      void SetFanSpeed(GenericState.FanSpeed a);
      GenericState.FanSpeed FanSpeed { get;}
      }
}
