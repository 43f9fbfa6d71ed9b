/*
 * Shared enums and delegate signatures for the bridge, covering debug and log levels, the
 * heating/cooling mode choice, and the callbacks that deliver zone, CoolMaster and Zentium update
 * info.
 */
namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
	public enum DebugLevel
	{
		Off = 0,
		/// <summary>
		/// Stat, Bus and Bri each take their own bit, so they can be combined, and All sets the low
		/// eight bits.
		/// </summary>
		Stat = 1,
		Bus = 2,
		Bri = 4,
		All = 255
	}

	public interface ILogger
	{
		void Log(LogSeverity level, string msg, params object[] args);
	}

	public enum LogSeverity
	{
		Notice = 0,
		Warning = 1,
		Error = 2
	}

	public delegate void ZoneUpdateDelegate(ZoneUpdateInfo info);
}

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration
{
	public enum Mode
	{
		Heat = 0,
		Cool = 1,
		HeatAndCool = 2
	}
}

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster
{
	public delegate void CoolMasterUpdateDelegate(CoolMasterUpdateInfo info);
}

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign
{
	public delegate void ZentiumUpdateDelegate(ZentiumUpdateInfo info);
}
