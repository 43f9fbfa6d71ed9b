/*
 * Bridges HVAC thermostats from three device families onto a BACnet host device so that an
 * external BACnet client can read and control them. The constructor only sets defaults and
 * subscribes to controller events. InitializeSystem registers the console commands and starts a
 * thread running LoadSetup. LoadSetup reads a JSON config from NVRAM, registers the BACnet device,
 * builds per-bus and per-hub clients, and links each configured zone to a ZoneController that owns
 * six BACnet objects. It then checks the licence against the number of distinct zones, and an
 * unlicensed system loses its BACnet objects after a one-hour trial. The console commands read and
 * change the shared bridgeStats list and the licence fields that LoadSetup fills.
 */
using Crestron.SimplSharp;                          // For Basic SIMPL# Classes
using Crestron.SimplSharp.CrestronIO;               // For Streams
using Crestron.SimplSharpPro;                       // For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.CrestronThread;        // For Threading
using Crestron.SimplSharpPro.Diagnostics;		    // For System Monitor Access

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


using Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration;
using Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster;
using Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    /// <summary>
    /// Crestron program entry point; the framework constructs it and then calls InitializeSystem.
    /// </summary>
    public class ControlSystem : CrestronControlSystem
    {
        /// <summary>
        /// Created inside LoadSetup, so it stays null until that thread has started; anything that
        /// logs before then has no logger.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// One entry per distinct zone index from the config, shared by every device family;
        /// makeBridgeStat looks up and adds entries, and the console commands read them.
        /// </summary>
        private List<ZoneController> bridgeStats;
        /// <summary>
        /// Base of the BACnet instance numbering; the constructor sets a default and LoadSetup
        /// replaces it with a positive baseId from the config.
        /// </summary>
        private uint instBase;
        /// <summary>
        /// Gap in instance numbers between consecutive zone indices; LoadSetup replaces it with a
        /// positive spanId from the config.
        /// </summary>
        private uint instSpan;
        /// <summary>
        /// Set only when the licence check fails; it fires OnTrialExpired once, then is cleared.
        /// </summary>
        private CTimer licenceTimer;
        /// <summary>
        /// Counts the distinct ZoneControllers created, not the configured stats, because a
        /// repeated index reuses an existing controller; it decides which licence keys are
        /// acceptable.
        /// </summary>
        private int statCount;
        /// <summary>
        /// Result of the licence check in LoadSetup, reported by HVACKEY.
        /// </summary>
        private bool licenced;
        /// <summary>
        /// Copied from the config so that HVACKEY can print it later.
        /// </summary>
        private string zenvatixLicence;

        /// <summary>
        /// Does no device or network I/O here; all such work is deferred to LoadSetup.
        /// </summary>
        public ControlSystem()
        {
            try
            {
                ErrorLog.Notice("== Crestron Home HVAC Bridge");
                ErrorLog.Notice("== Copyright (c) 2022 Zenvatix Limited");
                ErrorLog.Notice("== Support: Heatmiser (H)");
                ErrorLog.Notice("== Support: Coolmaster (C)");
                ErrorLog.Notice("== Support: Zentium (H & C)");
                // Logs the assembly version so that the running build can be identified from the
                // error log.
                ErrorLog.Notice("== Release Build : {0}", Crestron.SimplSharp.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                // Logged as an error rather than a notice, because without BACnet support the
                // bridge cannot expose any zone.
                if (SupportsBACNet)
                {
                    ErrorLog.Notice("== BACnet Support: YES");
                }
                else
                {
                    ErrorLog.Error("== BACnet Support: NO!");
                }

                //instantiate the generic stat list
                bridgeStats = new List<ZoneController>();
                // Defaults that give zone index 1 the instance base 1100; the config may override
                // both.
                instBase = 1000;
                instSpan = 100;
                // Raises the user-thread cap, since the setup thread plus the per-hub and per-bus
                // clients may each use threads.
                Thread.MaxNumberOfUserThreads = 20;

                //Subscribe to the controller events (System, Program, and Ethernet)
                CrestronEnvironment.SystemEventHandler += new SystemEventHandler(ControlSystem_ControllerSystemEventHandler);
                // The program-status handler unregisters the BACnet device when the program stops.
                CrestronEnvironment.ProgramStatusEventHandler += new ProgramStatusEventHandler(ControlSystem_ControllerProgramEventHandler);
                CrestronEnvironment.EthernetEventHandler += new EthernetEventHandler(ControlSystem_ControllerEthernetEventHandler);
            }
            catch (Exception ex)
            {
                // Constructor failures are logged and swallowed, so InitializeSystem still runs,
                // possibly with bridgeStats left null.
                ErrorLog.Error("Error in the constructor: {0}", ex.Message);
            }
        }

		/// <summary>
		/// ControlSystem Initialize Method
		/// </summary>
		public override void InitializeSystem()
        {
            // Every command is limited to administrator access on the console.
            try
            {
                CrestronConsole.AddNewConsoleCommand(ConsoleCommandDevlist, "DEVLIST", "List all of the reported devices in the system", ConsoleAccessLevelEnum.AccessAdministrator);
                CrestronConsole.AddNewConsoleCommand(ConsoleCommandSetvalue, "SETVALue", "Artifically set an analog value for testing", ConsoleAccessLevelEnum.AccessAdministrator);
                CrestronConsole.AddNewConsoleCommand(ConsoleCommandHvacKey, "HVACKEY", "Show info about the licence key", ConsoleAccessLevelEnum.AccessAdministrator);
                CrestronConsole.AddNewConsoleCommand(ConsoleCommandHvacHelp, "HVACHELP", "Show the configuration help manual", ConsoleAccessLevelEnum.AccessAdministrator);
                CrestronConsole.AddNewConsoleCommand(ConsoleCommandHvacDebug, "HVACDEBUG", "Turn on/off debug for one of the device types", ConsoleAccessLevelEnum.AccessAdministrator);
                CrestronConsole.AddNewConsoleCommand(ConsoleCommandHvacMode, "HVACMODE", "Set an operating mode for one of the device types", ConsoleAccessLevelEnum.AccessAdministrator);

                // The constructor starts the thread immediately, so InitializeSystem returns
                // without waiting for the config to load or for the devices to connect.
                new Thread(LoadSetup, null);
            }
            catch (Exception ex)
            {
                ErrorLog.Error("Error in InitializeSystem: {0}", ex.Message);
            }
        }

		#region Crestron-System-Event-Handlers

		/// <summary>
		/// Event Handler for Ethernet events: Link Up and Link Down. 
		/// Use these events to close / re-open sockets, etc. 
		/// </summary>
		/// <param name="ethernetEventArgs">This parameter holds the values 
		/// such as whether it's a Link Up or Link Down event. It will also indicate 
		/// wich Ethernet adapter this event belongs to.
		/// </param>
		void ControlSystem_ControllerEthernetEventHandler(EthernetEventArgs ethernetEventArgs)
        {
            // Both link cases are currently empty for the LAN adapter, so link changes do not
            // affect the bridge.
            switch (ethernetEventArgs.EthernetEventType)
            {//Determine the event type Link Up or Link Down
                case (eEthernetEventType.LinkDown):
                    //Next need to determine which adapter the event is for. 
                    //LAN is the adapter is the port connected to external networks.
                    if (ethernetEventArgs.EthernetAdapter == EthernetAdapterType.EthernetLANAdapter)
                    {
                    }
                    break;
                case (eEthernetEventType.LinkUp):
                    if (ethernetEventArgs.EthernetAdapter == EthernetAdapterType.EthernetLANAdapter)
                    {
                    }
                    break;
            }
        }

		/// <summary>
		/// Event Handler for Programmatic events: Stop, Pause, Resume.
		/// Use this event to clean up when a program is stopping, pausing, and resuming.
		/// This event only applies to this SIMPL#Pro program, it doesn't receive events
		/// for other programs stopping
		/// </summary>
		/// <param name="programStatusEventType"></param>
		void ControlSystem_ControllerProgramEventHandler(eProgramStatusEventType programStatusEventType)
        {
            // Only Stopping has an effect; pausing and resuming leave the BACnet registration in
            // place.
            switch (programStatusEventType)
            {
                case (eProgramStatusEventType.Stopping):
                    //The program has been stopped.
                    ControllerBACnetDevice.UnRegister();
                    break;
                case (eProgramStatusEventType.Paused):
                case (eProgramStatusEventType.Resumed):
                    break;
            }
        }

		/// <summary>
		/// Event Handler for system events, Disk Inserted/Ejected, and Reboot
		/// Use this event to clean up when someone types in reboot, or when your SD /USB
		/// removable media is ejected / re-inserted.
		/// </summary>
		/// <param name="systemEventType"></param>
		void ControlSystem_ControllerSystemEventHandler(eSystemEventType systemEventType)
        {
            // No system event is acted on; every case only breaks.
            switch (systemEventType)
            {
                case (eSystemEventType.DiskInserted):
                    //Removable media was detected on the system
                    break;
                case (eSystemEventType.DiskRemoved):
                    //Removable media was detached from the system
                    break;
                case (eSystemEventType.Rebooting):
                    //The system is rebooting. 
                    break;
            }
        }

        #endregion

        #region Bootstrapping

        /// <summary>
        /// This thread bypasses a Race Condition in Crestron Home which is
        ///  not resolved at Home version 2.705.0000.003.  If we perform our
        ///  IO type stuff in the constructor (or perhaps earlier in
        ///  InitializeSystem) then our Heatmiser transactions will timeout
        ///  and fail since the IP configuration of the CP3 has not been
        ///  updated to local from DHCP.
        /// </summary>
        /// <param name="_"></param>
        /// <returns></returns>
        private object LoadSetup(object _)
        {
            // The logger is created here on the setup thread rather than in the constructor.
            logger = new BridgeLogger();

            string configFileName = "\\NVRAM\\chbconfig.json";
            logger.Log(LogSeverity.Notice, "Loading config from: '{0}'", configFileName);
            // A null result means the file is missing or invalid, and the whole bridge then stays
            // unconfigured.
            BridgeConfig config = ConfigLoader.LoadBridgeConfig(configFileName, logger);

            if (config != null)
            {
                // The BACnet device instance and UDP port can be overridden; 47808 is the standard
                // BACnet/IP port. A zero value in the config keeps each default.
                uint instOverride = 101;
                if (config.idOverride > 0)
                {
                    instOverride = config.idOverride;
                }

                uint portOverride = 47808;
                if (config.portOverride > 0)
                {
                    portOverride = config.portOverride;
                }

                try
                {
                    // Registration must come before the setup methods, because makeBridgeStat adds
                    // objects to ControllerBACnetDevice.HostDevice.
                    ControllerBACnetDevice.Register(instOverride, "HVAC Crestron Home Bridge", portOverride);
				}
                catch (NotSupportedException ex)
                {
                    // Only NotSupportedException is caught here; setup continues either way, and
                    // the Registered check below reports the outcome.
                    logger.Log(LogSeverity.Error, "An error occured while registering the BACnet service: {0}", ex.Message);
                }

                if (ControllerBACnetDevice.Registered)
                {
                    logger.Log(LogSeverity.Notice, "Maximum BACnet Endpoints: {0}", ControllerBACnetDevice.EndpointsLimit);
                }
                else
                {
                    logger.Log(LogSeverity.Warning, "The BACnet service is not registered: {0}", ControllerBACnetDevice.RegistrationFailureReason);
                }

                // Base and span must be final before any zone is created, since makeBridgeStat
                // computes every object instance from them.
                if (config.baseId > 0)
                {
                    instBase = config.baseId;
                }
                if (config.spanId > 0)
                {
                    instSpan = config.spanId;
                }

                // Reset before the three setup calls, because makeBridgeStat increments it once
                // for each new zone index.
                statCount = 0;

                // The families share one instance space, so a zone index used in two families maps
                // to the same ZoneController and the same BACnet objects.
                setupHeatmiser(config);
                setupCoolMaster(config);
                setupZentium(config);

                zenvatixLicence = config.licenceKey;

                // With 8 zones or fewer, either of the two keys is accepted; with 9 or more, only
                // the second key is. For example, 9 distinct zones checked against the first key
                // alone fail.
                if (statCount <= 8)
                {
                    licenced = LicenceVerifier.VerifyLicence("NeoBridge", "<small-licence-key>", zenvatixLicence) ||
                        LicenceVerifier.VerifyLicence("NeoBridge", "<large-licence-key>", zenvatixLicence);
                }
                else
                {
                    licenced = LicenceVerifier.VerifyLicence("NeoBridge", "<large-licence-key>", zenvatixLicence);
                }

                if (!licenced)
                {
                    logger.Log(LogSeverity.Warning, "Key invalid [{0}] - falling back to trial mode.", zenvatixLicence);
                    // 3600000 ms is one hour; the zones work normally until OnTrialExpired removes
                    // their BACnet objects.
                    licenceTimer = new CTimer(OnTrialExpired, 3600000);
                }
                else
                {
                    logger.Log(LogSeverity.Notice, "Licence verification successful");
                }
            }
            else
            {
                logger.Log(LogSeverity.Error, "The config in invalid.  Please check the documentation.");
            }
            return null;
        }


        /// <summary>
        /// Hubs are keyed by IP address, and each hub gets its own HubController that is started
        /// and begins polling before any of its stats is registered.
        /// </summary>
        private void setupHeatmiser(BridgeConfig config)
        {
            if (config.hmHubs != null && config.hmHubs.Count > 0)
            {
                foreach (HeatmiserHub hub in config.hmHubs)
                {
                    // Start a client for each hub
                    HubController hmHubCl = new HubController();
                    hmHubCl.SetHubName(hub.ipAddress);
                    // Sets a poll interval of zero seconds on the hub client before it starts.
                    hmHubCl.SetPollSeconds(0);
                    hmHubCl.Start();
                    hmHubCl.StartPolling();

                    // A hub with no stats still gets a running, polling client; only a warning is
                    // logged.
                    if (hub.stats != null && hub.stats.Count > 0)
                    {
                        foreach (HeatmiserStat stat in hub.stats)
                        {
                            // An index of zero or less cannot be turned into a BACnet instance
                            // range, so that stat is skipped and logged.
                            if (stat.index > 0)
                            {
                                // Start a logical room thermostat
                                HeatmiserNeoStat hmZoneStat = new HeatmiserNeoStat();
                                // The stat is bound to its hub by the same IP address string given
                                // to the hub client, and to its room by ZoneName.
                                hmZoneStat.SetHubName(hub.ipAddress);
                                hmZoneStat.ZoneName = stat.name;
                                hmZoneStat.RegisterStat();

                                // Register the Heatmiser stat
                                if (LinkStatToBACnet(stat, hmZoneStat))
                                {
                                    logger.Log(LogSeverity.Notice, "The Heatmiser zone '{0}' was registered for BACnet", stat.name);
                                }
                                else
                                {
                                    logger.Log(LogSeverity.Error, "The Heatmiser zone '{0}' could not be registered for BACnet", stat.name);
                                }
                            }
                            else
                            {
                                logger.Log(LogSeverity.Error, "The Heatmiser zone '{0}' doesn't have a valid index", stat.name);
                            }
                        }
                    }
                    else
                    {
                        logger.Log(LogSeverity.Warning, "There are no Heatmiser stats defined in the config for hub '{0}'", hub.ipAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one CoolMasterClient per configured interface and shares it among all the zones
        /// on that interface.
        /// </summary>
        private void setupCoolMaster(BridgeConfig config)
        {
            if (config.cmHubs != null && config.cmHubs.Count > 0)
            {
                foreach (CoolMasterHub hub in config.cmHubs)
                {
                    // Start a client for each hub
                    CoolMasterClient cmHubCl = new CoolMasterClient(hub.ipAddress, hub.port, logger);

                    // Each CoolMasterStat receives the client, so every zone talks through its
                    // interface's single connection.
                    if (hub.zones != null && hub.zones.Count > 0)
                    {
                        foreach (CoolMasterZone zone in hub.zones)
                        {
                            // Same rule as the Heatmiser path: an index must be positive to get
                            // BACnet objects.
                            if (zone.index > 0)
                            {
                                // Start a logical room thermostat
                                CoolMasterStat cmZoneStat = new CoolMasterStat(zone, cmHubCl);

                                // Register the CoolMaster stat
                                if (LinkStatToBACnet(zone, cmZoneStat))
                                {
                                    logger.Log(LogSeverity.Notice, "The CoolMaster zone '{0}' was registered for BACnet", zone.name);
                                }
                                else
                                {
                                    logger.Log(LogSeverity.Error, "The CoolMaster zone '{0}' could not be registered for BACnet", zone.name);
                                }
                            }
                            else
                            {
                                logger.Log(LogSeverity.Error, "The CoolMaster zone '{0}' doesn't have a valid index", zone.name);
                            }

                        }
                    }
                    else
                    {
                        logger.Log(LogSeverity.Warning, "There are no CoolMaster zones defined for interface {0}", hub.ipAddress);
                    }
                }
            }
        }

        /// <summary>
        /// RS-485 buses: each bus client claims a COM port on this control system, and the stats on
        /// it are then registered to the bus by address.
        /// </summary>
        private void setupZentium(BridgeConfig config)
        {
            if (config.zenBuses != null && config.zenBuses.Count > 0)
            {
                foreach (ZentiumBus bus in config.zenBuses)
                {
                    // Start a client for each bus
                    ZentiumBusClient zenBus = new ZentiumBusClient();
                    // Port and baud must be set before RegisterBus, which is passed this control
                    // system so that it can claim the port.
                    zenBus.ComPortNum = bus.comPort;
                    zenBus.Baud = bus.baud;

                    if (!zenBus.RegisterBus(this, logger))
                    {
                        logger.Log(LogSeverity.Error, "Failed to initialise PBD Zentium RS-485 bus '{0}'", bus.comPort);
                        // A bus that fails to register is skipped together with all of its stats.
                        continue;
                    }

                    if (bus.stats != null && bus.stats.Count > 0)
                    {
                        // Unlike the other families, there is no index check here; an index of
                        // zero yields instance base instBase itself.
                        foreach (ConfigZentiumStat stat in bus.stats)
                        {
                            // Start a logical room thermostat
                            ZentiumStat zenZoneStat = new ZentiumStat((byte)stat.address, zenBus, stat.mode);
                            // The stat is registered on the bus before the BACnet link, so the bus
                            // can poll it once its objects exist.
                            zenBus.RegisterStat(zenZoneStat);

                            // Register the Zentium stat
                            if (LinkStatToBACnet(stat, zenZoneStat))
                            {
                                logger.Log(LogSeverity.Notice, "The Zentium address '{0}' was registered for BACnet", stat.address);
                            }
                            else
                            {
                                logger.Log(LogSeverity.Error, "The Zentium address '{0}' could not be registered for BACnet", stat.address);
                            }
                        }
                    }
                    else
                    {
                        logger.Log(LogSeverity.Warning, "There are no PBD Zentium stats defined in the config for RS-485 bus '{0}'", bus.comPort);
                    }
                }
            }
        }

        #endregion

        #region Logic Methods

        /// <summary>
        /// Timer callback for the unlicensed trial; it removes every object from the BACnet host
        /// device, which cuts all zones off from BACnet clients.
        /// </summary>
        internal void OnTrialExpired(object userObject)
        {
            logger.Log(LogSeverity.Warning, "Trial mode has expired.");
            licenceTimer = null;
            ControllerBACnetDevice.HostDevice.RemoveAllObjects();
        }

        // base + instance * span + offset uniquely defines each HVAC Crestron Home Bridge
        // the base and span can be changed by the user in the config file.
        private const uint instBasePresentTemp = 1;
        /// <summary>
        /// Offsets 1 to 6 within each zone's range; instance numbers of different zones stay
        /// distinct only while span is larger than 6.
        /// </summary>
        private const uint instBaseSetpoint = 2;
        private const uint instBaseMode = 3;
        private const uint instBaseState = 4;
        private const uint instBaseFanMode = 5;
        private const uint instBaseFanState = 6;

        /// <summary>
        /// Returns the existing controller for a zone index or creates one with its six BACnet
        /// objects. With base 1000 and span 100, index 3 gets base 1300 and objects 1301 (current
        /// temperature), 1302 (setpoint), 1303 (mode), 1304 (state), 1305 (fan mode) and 1306 (fan
        /// state). Returns null only if object creation throws.
        /// </summary>
        private ZoneController makeBridgeStat(uint instIdx, string name, eBACnetUnitType temp)
        {
            // Reuse is decided by the cooling zone id, so a second stat with the same index
            // attaches to this controller without adding objects again.
            ZoneController bridgeStat = bridgeStats.Find(c => c.GetCoolingZoneId() == instIdx);
            if (bridgeStat == null)
            {
                // The controller is added to the list and counted before any BACnet object is
                // created, so it stays listed even if a later step throws.
                bridgeStat = new ZoneController(instIdx, instBase + (instIdx * instSpan));
                bridgeStats.Add(bridgeStat);
                statCount++;

                try
                {
                    // Each object is wired to the controller only when AddObject reports success,
                    // so a failed add leaves that property unset while the other objects still go
                    // ahead.
                    if (ControllerBACnetDevice.HostDevice.AddObject(
                        new BACnetHostAnalogInputObject(instBase + (instIdx * instSpan) + instBasePresentTemp, name + " Current Temp", temp, 1, false, 1)))
                    {
                        // Analog inputs carry readings out to BACnet: current temperature here,
                        // and state and fan state below.
                        bridgeStat.CurrentTempObject = ControllerBACnetDevice.HostDevice.BACnetAnalogInputObjects[instBase + (instIdx * instSpan) + instBasePresentTemp];
                    }
                    if (ControllerBACnetDevice.HostDevice.AddObject(
                        new BACnetHostAnalogValueObject(instBase + (instIdx * instSpan) + instBaseSetpoint, name + " Setpoint", temp, 1)))
                    {
                        bridgeStat.HeatSetPointObject = ControllerBACnetDevice.HostDevice.BACnetAnalogValueObjects[instBase + (instIdx * instSpan) + instBaseSetpoint];
                        // Analog values can be written by BACnet clients; subscribing lets the
                        // controller react when a client changes the setpoint.
                        bridgeStat.SubscribeHeatingSetPoint();
                    }
                    if (ControllerBACnetDevice.HostDevice.AddObject(
                        new BACnetHostAnalogValueObject(instBase + (instIdx * instSpan) + instBaseMode, name + " Mode", eBACnetUnitType.NoUnits, 1)))
                    {
                        bridgeStat.ModeObject = ControllerBACnetDevice.HostDevice.BACnetAnalogValueObjects[instBase + (instIdx * instSpan) + instBaseMode];
                        // The mode value is preset before the subscription is attached.
                        bridgeStat.ModeObject.PresentValue.Value = 99;
                        bridgeStat.SubscribeHeatingMode();
                    }
                    if (ControllerBACnetDevice.HostDevice.AddObject(
                        new BACnetHostAnalogInputObject(instBase + (instIdx * instSpan) + instBaseState, name + " State", eBACnetUnitType.NoUnits, 1)))
                    {
                        bridgeStat.DemandObject = ControllerBACnetDevice.HostDevice.BACnetAnalogInputObjects[instBase + (instIdx * instSpan) + instBaseState];
                    }
                    if (ControllerBACnetDevice.HostDevice.AddObject(
                        new BACnetHostAnalogValueObject(instBase + (instIdx * instSpan) + instBaseFanMode, name + " Fan Mode", eBACnetUnitType.NoUnits, 1)))
                    {
                        bridgeStat.CoolFanSpeedObject = ControllerBACnetDevice.HostDevice.BACnetAnalogValueObjects[instBase + (instIdx * instSpan) + instBaseFanMode];
                        // The fan mode value is preset the same way as the mode value, before its
                        // subscription.
                        bridgeStat.CoolFanSpeedObject.PresentValue.Value = 99;
                        bridgeStat.SubscribeFanSpeed();
                    }
                    if (ControllerBACnetDevice.HostDevice.AddObject(
                        new BACnetHostAnalogInputObject(instBase + (instIdx * instSpan) + instBaseFanState, name + " Fan State", eBACnetUnitType.NoUnits, 1)))
                    {
                        bridgeStat.FanSpeedObject = ControllerBACnetDevice.HostDevice.BACnetAnalogInputObjects[instBase + (instIdx * instSpan) + instBaseFanState];
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during object creation is logged, and null makes the caller
                    // report the zone as unregistered.
                    logger.Log(LogSeverity.Error, "BACNet registration failure: {0}", ex.Message);
                    return null;
                }
            }
            return bridgeStat;
        }

        /// <summary>
        /// Each overload picks the temperature unit from the zone's scale, so only a first letter
        /// of f or F selects Fahrenheit; an empty or null scale gives Celsius.
        /// </summary>
        private bool LinkStatToBACnet(ConfigZentiumStat zenStat, ZentiumStat device)
        {
            eBACnetUnitType temp = eBACnetUnitType.DegreesCelsius;
            if (!string.IsNullOrEmpty(zenStat.scale))
            {
                if (zenStat.scale[0] == 'f' || zenStat.scale[0] == 'F')
                {
                    temp = eBACnetUnitType.DegreesFahrenheit;
                }
            }

            // Zentium zones have no configured name, so the label becomes "Zentium " followed by
            // the address, for example "Zentium 5 Setpoint".
            ZoneController bridgeStat = makeBridgeStat(zenStat.index, "Zentium " + zenStat.address, temp);
            if (bridgeStat == null)
            {
                return false;
            }

            // Attached only after the objects exist, so the controller has somewhere to publish
            // this stat's values.
            bridgeStat.AttachZentiumStat(device);

            return true;
        }

        private bool LinkStatToBACnet(HeatmiserStat stat, HeatmiserNeoStat device)
        {
            eBACnetUnitType temp = eBACnetUnitType.DegreesCelsius;
            if (!string.IsNullOrEmpty(stat.scale))
            {
                if (stat.scale[0] == 'f' || stat.scale[0] == 'F')
                {
                    temp = eBACnetUnitType.DegreesFahrenheit;
                }
            }

            // The configured stat name labels the BACnet objects and also matches rooms in DEVLIST
            // through the heating zone name.
            ZoneController bridgeStat = makeBridgeStat(stat.index, stat.name, temp);
            if (bridgeStat == null)
            {
                return false;
            }

            // The device options are applied after it is attached to its ZoneController.
            bridgeStat.AttachLegacyStat(device);

            device.SetTemperature(2);
            device.SetSetPoint(2);
            device.SetFrostFlag(3);
            device.SetHeatingFlag(3);
            device.SetCoolingFlag(3);

            return true;
        }

        private bool LinkStatToBACnet(CoolMasterZone zone, CoolMasterStat device)
        {
            eBACnetUnitType temp = eBACnetUnitType.DegreesCelsius;
            if (!string.IsNullOrEmpty(zone.scale))
            {
                if (zone.scale[0] == 'f' || zone.scale[0] == 'F')
                {
                    temp = eBACnetUnitType.DegreesFahrenheit;
                }
            }

            // The zone name from the config labels all six BACnet objects.
            ZoneController bridgeStat = makeBridgeStat(zone.index, zone.name, temp);
            if (bridgeStat == null)
            {
                return false;
            }

            bridgeStat.AttachCoolMasterStat(device);

            return true;
        }


        /// <summary>
        /// Prints two views: every hub from HubRegistry with each room's pairing, online state and
        /// linked zone id, then every ZoneController with its type codes, mode and demand.
        /// </summary>
        private void ConsoleCommandDevlist(string cmd)
        {
            CrestronConsole.PrintLine("");

            foreach (RegisteredHub hub in HubRegistry.RegisteredHubs.Values)
            {
                CrestronConsole.PrintLine("Heatmiser Hub: {0}", hub.GetController().GetHubName());
                foreach (HeatmiserNeoStat room in hub.GetZones().Values)
                {
                    // A room is matched to its controller by heating zone name, so a room with no
                    // matching name prints "No BACnet".
                    ZoneController bs = bridgeStats.Find(c => c.IsStatPresent(ZoneController.StatKind.Heating) && c.GetHeatingZoneName() == room.ZoneName);
                    // Fixed-width columns: 32 characters for the room name and 10 for each flag.
                    // The Online column is printed only when the offline flag is 0.
                    CrestronConsole.PrintLine("  {0,-32}|{1,10}|{2,10}|{3,10}", room.ZoneName, room.IsRegistered() ? "Paired" : "Unknown", room.GetOfflineFlag() == 0 ? "Online" : "Offline", bs != null ? bs.GetHeatingZoneId().ToString() : "No BACnet");
                }
            }

            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Generic Bridges Defined:");
            foreach (ZoneController bridgeStat in bridgeStats)
            {
                // The zone index is printed with at least two digits, so index 3 shows as 03.
                CrestronConsole.PrintLine("  ZoneIdx:{0:00}, Type:'{1}', Name:'{2}', Mode:'{3}', Demand:'{4}'", bridgeStat.GetCoolingZoneId(),
                    bridgeStat.GetStatCodes(), bridgeStat.GetZoneName(), bridgeStat.GetOpMode(), bridgeStat.IsInDemand());
            }
        }


        /// <summary>
        /// Prints a help text built into the assembly as a manifest resource.
        /// </summary>
        private void ConsoleCommandHvacHelp(string cmd)
        {
            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Zenvatix HVAC Bridge for Crestron Home Manual");
            CrestronConsole.PrintLine("===============================================");

            using (Stream s = Crestron.SimplSharp.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zenvatix.SimplSharpPro.CrestronHomeBridge.SetupHelp.txt"))
            using (var reader = new StreamReader(s))
            {
                string manual = reader.ReadToEnd();
                // Split on carriage returns so that each line is sent through PrintLine
                // separately.
                foreach (string s2 in manual.Split('\r'))
                {
                    CrestronConsole.PrintLine(s2);
                }
            }
        }


        /// <summary>
        /// Expects exactly "&lt;index&gt; &lt;mode&gt;"; for example, "3 heat" becomes ["3",
        /// "HEAT"], parses to the Heat mode, and applies it to the controller whose cooling zone id
        /// is 3.
        /// </summary>
        private void ConsoleCommandHvacMode(string cmd)
        {
            CrestronConsole.PrintLine("");

            string cmdU = cmd.ToUpper();
            string[] bits = cmdU.Split(' ');
            // Any other word count, including "?" or a doubled space, only prints the usage line.
            if (bits.Length == 2)
            {
                GenericState.OpMode mode = GenericState.OpMode.Off;
                try
                {
                    // The mode is parsed before the index, so a bad mode is reported even when the
                    // index is also bad.
                    mode = (GenericState.OpMode)Enum.Parse(typeof(GenericState.OpMode), bits[1], true);
                }
                catch
                {
                    CrestronConsole.PrintLine("HVACMODE: Unknown mode. Use HVACMODE ? for help.");
                    return;
                }

                uint index = 0;
                try
                {
                    index = uint.Parse(bits[0]);
                }
                catch
                {
                    CrestronConsole.PrintLine("HVACMODE: Bad zone index. Use HVACMODE ? for help.");
                    return;
                }

                // Stops at the first controller with a matching zone id; each index has only one
                // because makeBridgeStat reuses existing controllers.
                foreach (ZoneController bridgeStat in bridgeStats)
                {
                    if (bridgeStat.GetCoolingZoneId() == index)
                    {
                        CrestronConsole.PrintLine("Setting operating mode for '{0}:{1}' to '{2}'", bridgeStat.GetCoolingZoneId(), bridgeStat.GetZoneName(), mode);
                        bridgeStat.SetOpMode(mode);
                        return;
                    }
                }
                CrestronConsole.PrintLine("HVACMODE: Unknown device name.  Use HVACMODE ? for help.");
            }
            else
            {
                CrestronConsole.PrintLine("HVACMODE <ZoneIndex> <OFF|COOL|HEAT|AUTO>");
            }
        }


        /// <summary>
        /// Expects "&lt;family&gt; &lt;level&gt;"; for example, "hm stat" sends the level to every
        /// ZoneController with the code "hm".
        /// </summary>
        private void ConsoleCommandHvacDebug(string cmd)
        {
            CrestronConsole.PrintLine("");

            string cmdU = cmd.ToUpper();
            string[] bits = cmdU.Split(' ');
            if (bits.Length == 2)
            {
                DebugLevel mode = DebugLevel.Off;
                try
                {
                    // The parse ignores case, so the level name does not depend on how the enum
                    // members are capitalised.
                    mode = (DebugLevel)Enum.Parse(typeof(DebugLevel), bits[1], true);
                }
                catch
                {
                    CrestronConsole.PrintLine("HVACDEBUG: Unknown debug code. Use HVACDEBUG ? for help.");
                    return;
                }

                string type = bits[0].ToLower();
                switch (type)
                {
                    case "hm":
                    case "cm":
                    case "pb":
                        CrestronConsole.PrintLine("Setting debug for '{0}' to '{1}'", bits[0].ToUpper(), mode);
                        // The command goes to every controller regardless of family; each
                        // ZoneController decides from the code which of its stats are affected.
                        foreach (ZoneController bridgeStat in bridgeStats)
                        {
                            bridgeStat.SetDebugLevel(bits[0].ToLower(), mode);
                        }
                        break;
                    default:
                        CrestronConsole.PrintLine("HVACDEBUG: Unknown device code.  Use HVACDEBUG ? for help.");
                        break;
                }
            }
            else
            {
                CrestronConsole.PrintLine("HVACDEBUG <HM|CM|PB> <OFF|STAT|BUS|BRI|ALL>");
                CrestronConsole.PrintLine("Where HM = Heatmiser");
                CrestronConsole.PrintLine("      CM = CoolMaster");
                CrestronConsole.PrintLine("      PB = Polar Bear Design (Zentium)");
                CrestronConsole.PrintLine("      OFF  = Turn off debugging");
                CrestronConsole.PrintLine("      STAT = Enable stat debug info");
                CrestronConsole.PrintLine("      BUS  = Enable comms bus/hub debug info");
                CrestronConsole.PrintLine("      BRI  = Enable logical bridge debug info");
                CrestronConsole.PrintLine("      ALL  = Enable all debug info");
            }
        }


        /// <summary>
        /// Writes the present value of a BACnet analog value object by instance id; for example,
        /// "1302 21" sets the setpoint of zone index 3 under the default numbering.
        /// </summary>
        private void ConsoleCommandSetvalue(string cmd)
        {
            string cmdU = cmd.ToUpper();
            string[] bits = cmdU.Split(' ');
            uint objectId, value;
            // Both numbers must parse as unsigned integers, so negative or fractional values only
            // print the usage line.
            if (bits.Length == 2 && uint.TryParse(bits[0], out objectId) && uint.TryParse(bits[1], out value))
            {
                CrestronConsole.PrintLine("Setting '{0}' Analog Value to '{1}'", objectId, value);

                // Only analog value objects are looked up, which means setpoint, mode and fan
                // mode; the analog inputs at offsets 1, 4 and 6 cannot be set here.
                BACnetHostAnalogValueObject param = ControllerBACnetDevice.HostDevice.BACnetAnalogValueObjects[objectId];

                if (param != null)
                {
                    param.PresentValue.Value = value;
                }
                else
                {
                    CrestronConsole.PrintLine("SETVALUE - bad object?");
                }
            }
            else
            {
                CrestronConsole.PrintLine("SETVALUE <BACnet Object Id> <Decimal Value>");
            }
        }


        /// <summary>
        /// Shows the serial number and MAC address next to the configured key and the zone count,
        /// which decides which keys are accepted.
        /// </summary>
        private void ConsoleCommandHvacKey(string dummy)
        {
            CrestronConsole.PrintLine("");

            CrestronConsole.PrintLine("Serial number : {0}", SerialNumber());
            CrestronConsole.PrintLine("MAC Address   : {0}", CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0));
            CrestronConsole.PrintLine("Key           : {0}", zenvatixLicence);
            CrestronConsole.PrintLine("Stat Count    : {0}", statCount);
            CrestronConsole.PrintLine("Key is        : {0}", licenced ? "GOOD" : "NOT VALID");
        }


        private static string SerialNumber()
        {
            // Takes the serial number from the control system's version string.
            return extractSerial(SystemMonitor.VersionInformation.ControlSystemVersion);
        }


        private static string extractSerial(string input)
        {
            // Captures the text between the last '#' and the closing bracket; for example, "X [Y
            // #AB12]" gives "AB12", which is then converted to a serial number.
            Regex r = new Regex(@".+?\[.+#(.+?)\]");
            Match mt = r.Match(input);

            if (mt.Success)
                return CrestronEnvironment.ConvertTSIDToSerialNumber(mt.Groups[1].Value);

            // On no match, the input is logged and null is returned, so HVACKEY prints an empty
            // serial number.
            ErrorLog.Error("Unable to extract serial from '" + input + "'");
            return null;
        }

        #endregion
    }
}
