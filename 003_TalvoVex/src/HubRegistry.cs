/*
 * Keeps process-wide tables of hubs keyed by name and links each hub's controller to the zones and
 * thermostats that refer to it. RegisteredHubs maps a name to a RegisteredHub holding zone
 * objects, and PendingHubs maps it to a PendingHub holding Thermostat objects. Zones and stats can
 * be added before a controller exists, which creates empty entries that RegisterHub later fills,
 * while FindZone, FindStat and FindHub return null until a controller is attached. HubController
 * owns one HubConnection, sends discovery, poll, statistics and holiday commands through it, runs
 * the poll timer and raises feedback events. Thermostat sends on and off commands through the
 * controller found for its hub name.
 */
namespace Zenvatix.SimplSharpPro.CrestronHomeBridge {
    using System.Collections.Generic;
    using Crestron.SimplSharp;
    using Crestron.SimplSharp.CrestronSockets;

    internal static class HubRegistry {
        /// <summary>
        /// Both tables are static and shared by every controller and thermostat, with no locking in
        /// this class.
        /// </summary>
        public static Dictionary<string, RegisteredHub> RegisteredHubs = new Dictionary<string, RegisteredHub>();
        public static Dictionary<string, PendingHub> PendingHubs = new Dictionary<string, PendingHub>();
        /// <summary>
        /// Returns true only when this call attaches the controller to an entry that had none.
        /// Example: after RegisterZone("A", "Z1") created a bare entry, RegisterHub("A", c) sets c
        /// on it and on the pending entry and returns true; a second call finds a controller and
        /// returns false. An empty or null name returns false.
        /// </summary>
        public static bool RegisterHub(string hubName, HubController controller) {
            if (!string.IsNullOrEmpty(hubName)) {
                RegisteredHub registeredHub;
                RegisteredHubs.TryGetValue(hubName, out registeredHub);
                PendingHub pendingHub;
                PendingHubs.TryGetValue(hubName, out pendingHub);
                if (registeredHub != null) {
                    if (registeredHub.GetController() == null) {
                        registeredHub.SetController(controller);
                        // Keeps both tables pointing at the same controller, creating the pending
                        // entry if RegisterStat or StoreStat never made one.
                        GetOrCreatePendingHub(hubName).SetController(controller);
                        return true;
                    }
                    return false;
                } else {
                    // The RegisteredHub is added before the pending entry is examined, so it stays
                    // in the table even when the method goes on to return false.
                    RegisteredHub newRegisteredHub = new RegisteredHub();
                    newRegisteredHub.SetController(controller);
                    RegisteredHubs.Add(hubName, newRegisteredHub);
                    if (pendingHub != null) {
                        if (pendingHub.GetController() == null) {
                            pendingHub.SetController(controller);
                            return true;
                        }
                        return false;
                    } else {
                        PendingHub newPendingHub = new PendingHub();
                        newPendingHub.SetController(controller);
                        PendingHubs.Add(hubName, newPendingHub);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a controller only when the name is present in both tables, and takes it from the
        /// PendingHubs entry. A null name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static HubController FindHub(string hubName) {
            if (!RegisteredHubs.ContainsKey(hubName)) {
                return null;
            }
            if (!PendingHubs.ContainsKey(hubName)) {
                return null;
            }
            if (PendingHubs.ContainsKey(hubName)) {
                return PendingHubs[hubName].GetController();
            }
            return RegisteredHubs[hubName].GetController();
        }

        /// <summary>
        /// A newly created entry has no controller until RegisterHub sets one.
        /// </summary>
        private static RegisteredHub GetOrCreateRegisteredHub(string hubName) {
            RegisteredHub hub;
            if (!RegisteredHubs.ContainsKey(hubName)) {
                hub = new RegisteredHub();
                RegisteredHubs.Add(hubName, hub);
            } else {
                hub = RegisteredHubs[hubName];
            }
            return hub;
        }

        /// <summary>
        /// Creates the zone marked as registered, or marks an existing one registered again; it
        /// always returns true.
        /// </summary>
        public static bool RegisterZone(string hubName, string zoneName) {
            RegisteredHub hub = GetOrCreateRegisteredHub(hubName);
            if (!hub.GetZones().ContainsKey(zoneName)) {
                HeatmiserNeoStat zone = new HeatmiserNeoStat();
                zone.SetHubName(hubName);
                zone.ZoneName = zoneName;
                zone.SetRegistered(true);
                hub.GetZones()[zoneName] = zone;
            } else {
                hub.GetZones()[zoneName].SetRegistered(true);
            }
            return true;
        }

        /// <summary>
        /// Replaces whatever was stored under zone.ZoneName, so FindZone returns this exact
        /// instance afterwards.
        /// </summary>
        public static bool StoreZone(string hubName, HeatmiserNeoStat zone) {
            RegisteredHub hub = GetOrCreateRegisteredHub(hubName);
            hub.GetZones()[zone.ZoneName] = zone;
            return true;
        }

        /// <summary>
        /// Returns null when the hub is unknown, has no controller yet, or lacks the zone.
        /// </summary>
        public static HeatmiserNeoStat FindZone(string hubName, string zoneName) {
            RegisteredHub hub;
            RegisteredHubs.TryGetValue(hubName, out hub);
            if (hub != null) {
                if (hub.GetController() == null) {
                    return null;
                }
                if (!hub.GetZones().ContainsKey(zoneName)) {
                    return null;
                }
                return hub.GetZones()[zoneName];
            }
            return null;
        }

        private static PendingHub GetOrCreatePendingHub(string hubName) {
            PendingHub hub;
            if (!PendingHubs.ContainsKey(hubName)) {
                hub = new PendingHub();
                PendingHubs.Add(hubName, hub);
            } else {
                hub = PendingHubs[hubName];
            }
            return hub;
        }

        /// <summary>
        /// Creates a Thermostat only when the name is new and keeps any existing one, whereas
        /// StoreStat overwrites.
        /// </summary>
        public static bool RegisterStat(string hubName, string statName) {
            PendingHub hub = GetOrCreatePendingHub(hubName);
            if (!hub.GetPendingStats().ContainsKey(statName)) {
                Thermostat stat = new Thermostat();
                stat.SetHubName(hubName);
                stat.SetStatName(statName);
                hub.GetPendingStats()[statName] = stat;
            }
            return true;
        }

        /// <summary>
        /// Keyed by stat.GetStatName(), so a null stat name makes the dictionary throw.
        /// </summary>
        public static bool StoreStat(string hubName, Thermostat stat) {
            PendingHub hub = GetOrCreatePendingHub(hubName);
            hub.GetPendingStats()[stat.GetStatName()] = stat;
            return true;
        }

        /// <summary>
        /// Stats stay hidden until the hub's controller is attached, and Thermostat.IsRegistered
        /// relies on exactly this lookup.
        /// </summary>
        public static Thermostat FindStat(string hubName, string statName) {
            PendingHub hub;
            PendingHubs.TryGetValue(hubName, out hub);
            if (hub != null) {
                if (hub.GetController() == null) {
                    return null;
                }
                if (!hub.GetPendingStats().ContainsKey(statName)) {
                    return null;
                }
                return hub.GetPendingStats()[statName];
            }
            return null;
        }
    }

    /// <summary>
    /// The constructor subscribes OnResponse to its own connection, so replies to this controller's
    /// commands come back here.
    /// </summary>
    internal sealed class HubController {
        private string lastMessage = "";
        private DebugLevel debugLevel;
        /// <summary>
        /// These values change only through setters that raise an event when the new value differs
        /// from the old one.
        /// </summary>
        private ushort highestMonthTemp;
        private ushort highestWeekTemp;
        private ushort highestYearTemp;
        private ushort lowestMonthTemp;
        private ushort lowestWeekTemp;
        private ushort lowestYearTemp;

        /// <summary>
        /// ReportStats calls this once per zone, passing consecutive indexes starting at 0.
        /// </summary>
        public delegate void StatListCallback(ushort index, SimplSharpString text);

        /// <summary>
        /// Invoked with a FeedbackArgs as the sender argument and null as the EventArgs argument.
        /// </summary>
        public delegate void ControllerChangedHandler(object sender, System.EventArgs args);

        public HubConnection Connection;
        /// <summary>
        /// Milliseconds, derived from pollSeconds in StartPolling.
        /// </summary>
        private int pollInterval;
        private ControllerChangedHandler controllerChanged;
        private CTimer pollTimer;
        /// <summary>
        /// Checked by ResetPollTimer so a stopped timer is not restarted.
        /// </summary>
        private bool polling = false;
        private string hubName;
        private ushort pollSeconds;
        private StatListCallback statListCallback;

        public HubController() {
            Connection = new HubConnection();
            Connection.AddResponseHandler(OnResponse);
        }

        public DebugLevel GetDebugLevel() {
            return debugLevel;
        }

        public void SetDebugLevel(DebugLevel level) {
            debugLevel = level;
            // Keeps the connection's debug output in step with the controller's level.
            if (Connection != null) {
                Connection.SetDebugLevel(level);
            }
        }

        public string GetHubName() {
            return hubName;
        }

        public void SetHubName(string name) {
            hubName = name;
        }

        public ushort GetPollSeconds() {
            return pollSeconds;
        }

        public void SetPollSeconds(ushort value) {
            pollSeconds = value;
        }

        public string GetLastMessage() {
            return lastMessage;
        }

        /// <summary>
        /// Raises LAST_MSG only when the text changes, so a repeated identical status produces no
        /// event. Handlers read the name and text from the sender argument, since the second
        /// argument is null.
        /// </summary>
        public void SetLastMessage(string message) {
            if (lastMessage != message) {
                lastMessage = message;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("LAST_MSG");
                    args.SetText(lastMessage);
                    controllerChanged(args, null);
                }
            }
        }

        public ushort GetHighestMonthTemp() {
            return highestMonthTemp;
        }

        /// <summary>
        /// Follows the same change-only pattern but sets no text, so handlers must read the value
        /// through the matching getter.
        /// </summary>
        public void SetHighestMonthTemp(ushort value) {
            if (highestMonthTemp != value) {
                highestMonthTemp = value;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("HIGHESTMONTHTEMP");
                    controllerChanged(args, null);
                }
            }
        }

        public ushort GetHighestWeekTemp() {
            return highestWeekTemp;
        }

        public void SetHighestWeekTemp(ushort value) {
            if (highestWeekTemp != value) {
                highestWeekTemp = value;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("HIGHESTWEEKTEMP");
                    controllerChanged(args, null);
                }
            }
        }

        public ushort GetHighestYearTemp() {
            return highestYearTemp;
        }

        public void SetHighestYearTemp(ushort value) {
            if (highestYearTemp != value) {
                highestYearTemp = value;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("HIGHESTYEARTEMP");
                    controllerChanged(args, null);
                }
            }
        }

        public ushort GetLowestMonthTemp() {
            return lowestMonthTemp;
        }

        public void SetLowestMonthTemp(ushort value) {
            if (lowestMonthTemp != value) {
                lowestMonthTemp = value;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("LOWESTMONTHTEMP");
                    controllerChanged(args, null);
                }
            }
        }

        public ushort GetLowestWeekTemp() {
            return lowestWeekTemp;
        }

        public void SetLowestWeekTemp(ushort value) {
            if (lowestWeekTemp != value) {
                lowestWeekTemp = value;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("LOWESTWEEKTEMP");
                    controllerChanged(args, null);
                }
            }
        }

        public ushort GetLowestYearTemp() {
            return lowestYearTemp;
        }

        public void SetLowestYearTemp(ushort value) {
            if (lowestYearTemp != value) {
                lowestYearTemp = value;
                if (controllerChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("LOWESTYEARTEMP");
                    controllerChanged(args, null);
                }
            }
        }

        /**
         * We report all Devices in our System registered with any HomeHubBridge
         */
        public StatListCallback GetStatListCallback() {
            return statListCallback;
        }

        public void SetStatListCallback(StatListCallback callback) {
            statListCallback = callback;
        }

        /// <summary>
        /// Numbers every zone of every registered hub with one shared counter. Example: hub A with
        /// zones Z1 and Z2 and hub B with Z3 yield indexes 0, 1 and 2, whichever controller calls
        /// this.
        /// </summary>
        public void ReportStats() {
            int index = 0;
            StatListCallback callback = GetStatListCallback();
            if (callback != null) {
                string text;
                foreach (var hub in HubRegistry.RegisteredHubs) {
                    foreach (var zone in hub.Value.GetZones()) {
                        // Produces text such as "Hub: A, Stat: Z1".
                        text = string.Format("Hub: {0}, Stat: {1}", hub.Key, zone.Key);
                        callback((ushort)index++, new SimplSharpString(text));
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddControllerChanged(ControllerChangedHandler handler) {
            controllerChanged += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveControllerChanged(ControllerChangedHandler handler) {
            controllerChanged -= handler;
        }

        /// <summary>
        /// The hub name also serves as the network address. The result of RegisterHub is ignored,
        /// so discovery is sent even when another controller already owns the name. Nothing happens
        /// for a null or empty name.
        /// </summary>
        public void Start() {
            if (!string.IsNullOrEmpty(GetHubName())) {
                Connection.Address = GetHubName();
                HubRegistry.RegisterHub(GetHubName(), this);
                SendDiscovery();
            }
        }

        /// <summary>
        /// Only a GetZonesCommand reply updates the message; other replies are ignored here.
        /// </summary>
        private void OnResponse(CommandBase command) {
            if (command is GetZonesCommand) {
                SetLastMessage("Initialisation Complete");
            }
        }

        /// <summary>
        /// Example: pollSeconds 30 gives 30000 ms and the message "30 seconds"; 0 falls back to
        /// 10000 ms. The timer first fires after one interval, so SendPoll is also called once
        /// immediately.
        /// </summary>
        public void StartPolling() {
            if (GetPollSeconds() > 0) {
                pollInterval = GetPollSeconds() * 1000;
            } else {
                pollInterval = 10000;
            }
            pollTimer = new CTimer(OnPollTimer, null, pollInterval, pollInterval);
            polling = true;
            SetLastMessage("Poll Started - Interval : " + (pollInterval / 1000) + " seconds");
            SendPoll();
        }

        /// <summary>
        /// The timer is stopped but kept, and clearing polling stops ResetPollTimer from restarting
        /// it.
        /// </summary>
        public void StopPolling() {
            SetLastMessage("Poll Stopped");
            polling = false;
            if (pollTimer != null) {
                pollTimer.Stop();
            }
        }

        /// <summary>
        /// Pushes the next poll a full interval away; it does nothing while polling is off.
        /// </summary>
        public void ResetPollTimer() {
            if (pollTimer != null) {
                if (polling) {
                    pollTimer.Reset(pollInterval, pollInterval);
                }
            }
        }

        private void OnPollTimer(object state) {
            SetLastMessage("Poll Trigger :" + System.DateTime.Now.ToString("dd/MM/yyy HH:mm:ss"));
            SendPoll();
        }

        /// <summary>
        /// Resetting first means any sent command delays the next poll. The status read right after
        /// Connect reports whether the connect started, not the hub's reply, which arrives later.
        /// </summary>
        private void SendCommand(CommandBase command) {
            ResetPollTimer();
            Connection.Connect(command);
            SetLastMessage(Connection.GetStatus());
        }

        /**
         * Stat Discovery Message
         */
        private void SendDiscovery() {
            SendCommand(new GetZonesCommand(this));
        }

        /**
         * Stat Info Message
         */
        public void SendPoll() {
            SendCommand(new InfoCommand(this));
        }

        /**
         * Get Set Temp history
         */
        public void SendStatistics() {
            SendCommand(new StatisticsCommand(this));
        }

        /**
         * Cancel current Holiday settings
         */
        public void SendHolidayCancel() {
            SendCommand(new HolidayCancelCommand());
        }

        /**
         * Set current Holiday settings
         */
        public void SendHoliday(ushort days) {
            // A day count of 0 is treated as a cancel request.
            if (days > 0) {
                SendCommand(new HolidayCommand(days));
                return;
            }
            SendHolidayCancel();
        }

        /// <summary>
        /// Returns null until this hub name has a registered controller.
        /// </summary>
        public HeatmiserNeoStat GetZone(string zoneName) {
            return HubRegistry.FindZone(GetHubName(), zoneName);
        }

        public Thermostat GetStat(string statName) {
            return HubRegistry.FindStat(GetHubName(), statName);
        }
    }

    /// <summary>
    /// Holds the thermostats waiting on one hub name, together with that hub's controller.
    /// </summary>
    internal sealed class PendingHub {
        private HubController controller;
        private Dictionary<string, Thermostat> pendingStats = new Dictionary<string, Thermostat>();

        public PendingHub() {
        }

        public HubController GetController() {
            return controller;
        }

        public void SetController(HubController value) {
            controller = value;
        }

        public Dictionary<string, Thermostat> GetPendingStats() {
            return pendingStats;
        }
    }

    /// <summary>
    /// Holds the zones of one hub name, together with that hub's controller.
    /// </summary>
    internal sealed class RegisteredHub {
        private HubController controller;
        private Dictionary<string, HeatmiserNeoStat> zones = new Dictionary<string, HeatmiserNeoStat>();

        public RegisteredHub() {
        }

        public HubController GetController() {
            return controller;
        }

        public void SetController(HubController value) {
            controller = value;
        }

        public Dictionary<string, HeatmiserNeoStat> GetZones() {
            return zones;
        }
    }

    /// <summary>
    /// Finds its hub's connection through the registry by hub name and stat name rather than
    /// holding a controller itself.
    /// </summary>
    internal sealed class Thermostat {
        private string lastMessage = "";
        private string hubName;
        private string statName;
        private StateChangedHandler stateChanged;
        private ushort primaryState;
        private ushort secondaryState;

        public delegate void StateChangedHandler(object sender, System.EventArgs args);

        public string GetHubName() {
            return hubName;
        }

        public void SetHubName(string name) {
            hubName = name;
        }

        public string GetStatName() {
            return statName;
        }

        public void SetStatName(string name) {
            statName = name;
        }

        /// <summary>
        /// Stores this instance and replaces any placeholder made by RegisterStat. StoreStat always
        /// returns true, so REGISTERED fires whenever the hub name is set and a handler is
        /// attached.
        /// </summary>
        public void Register() {
            if (!string.IsNullOrEmpty(GetHubName())) {
                if (HubRegistry.StoreStat(GetHubName(), this)) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("REGISTERED");
                    if (stateChanged != null) {
                        stateChanged(args, null);
                    }
                }
            }
        }

        /**
         * This event provides a flag when the Stat's state has been updated.
         */
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddStateChanged(StateChangedHandler handler) {
            stateChanged += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveStateChanged(StateChangedHandler handler) {
            stateChanged -= handler;
        }

        public ushort GetPrimaryState() {
            return primaryState;
        }

        /// <summary>
        /// Primary and secondary changes both raise the same STATE name.
        /// </summary>
        public void SetPrimaryState(ushort value) {
            if (primaryState != value) {
                primaryState = value;
                if (stateChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("STATE");
                    stateChanged(args, null);
                }
            }
        }

        public ushort GetSecondaryState() {
            return secondaryState;
        }

        public void SetSecondaryState(ushort value) {
            if (secondaryState != value) {
                secondaryState = value;
                if (stateChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("STATE");
                    stateChanged(args, null);
                }
            }
        }

        /// <summary>
        /// Stays 0 until the hub's controller is attached, because IsRegistered goes through
        /// FindStat.
        /// </summary>
        public ushort GetRegisteredFlag() {
            return IsRegistered() ? (ushort)1 : (ushort)0;
        }

        public string GetLastMessage() {
            return lastMessage;
        }

        public void SetLastMessage(string message) {
            if (lastMessage != message) {
                lastMessage = message;
                if (stateChanged != null) {
                    FeedbackArgs args = new FeedbackArgs();
                    args.SetName("LAST_MSG");
                    stateChanged(args, null);
                }
            }
        }

        /// <summary>
        /// Returns null when FindHub finds no controller for the hub name.
        /// </summary>
        private HubConnection GetConnection() {
            HubController controller = HubRegistry.FindHub(GetHubName());
            if (controller != null) {
                return controller.Connection;
            }
            return null;
        }

        /// <summary>
        /// Needs a stat name and an entry returned by FindStat; that entry may be a different
        /// Thermostat instance stored under the same names.
        /// </summary>
        private bool IsRegistered() {
            if (GetStatName() != null) {
                Thermostat stat = HubRegistry.FindStat(GetHubName(), GetStatName());
                if (stat != null) {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// When the stat is not registered, no command is sent and the message names the command
        /// and the stat.
        /// </summary>
        private void SendCommand(CommandBase command) {
            if (IsRegistered()) {
                GetConnection().Connect(command);
                // Reads the status right after Connect, so it reflects the connect attempt rather
                // than the reply.
                SetLastMessage(GetConnection().GetStatus());
                return;
            }
            SetLastMessage(command.ToString() + ": [" + GetStatName() + "] Stat is not registered!");
        }

        /// <summary>
        /// Sets primary to 0 and secondary to 1, then sends a TimerOffCommand for this stat's zone;
        /// the local states change even when the send is refused.
        /// </summary>
        public void SendOn() {
            TimerOffCommand command = new TimerOffCommand {
                zoneNames = new string[] {
                    GetStatName()
                }
            };
            SetPrimaryState(0);
            SetSecondaryState(1);
            SendCommand(command);
        }

        /// <summary>
        /// Sets primary to 1 and secondary to 0, then sends a TimerOnCommand for this stat's zone.
        /// </summary>
        public void SendOff() {
            TimerOnCommand command = new TimerOnCommand {
                zoneNames = new string[] {
                    GetStatName()
                }
            };
            SetPrimaryState(1);
            SetSecondaryState(0);
            SendCommand(command);
        }
    }

    /// <summary>
    /// One request is shared by OnConnected and OnTimeout. The timer callback sets TimedOut, and
    /// the receive loop reads it once it has finished.
    /// </summary>
    internal sealed class PendingRequest {
        public TCPClient Client;
        public CommandBase Command;
        public bool TimedOut;
        public CTimer TimeoutTimer;

        public PendingRequest(TCPClient client, CommandBase command) {
            this.Client = client;
            this.Command = command;
            this.TimedOut = false;
        }
    }
}
