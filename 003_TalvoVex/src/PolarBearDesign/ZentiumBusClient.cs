/*
 * Polls a set of Zentium thermostats over a Modbus RTU serial line, sends them set commands, and
 * passes each decoded reply to a callback registered for that thermostat's id. RegisterBus must
 * run first, because it opens the port and creates the queue and timers that everything else uses.
 * RegisterStat starts a 500 ms poll timer; each tick GetNextStatId picks the next stat and
 * register, and SendMessage either sends at once or queues while the bus is held for 200 ms.
 * Received bytes collect in _rxBuffer until the line has been quiet for 10 ms. ProcessPacket then
 * decodes the frame against _mostRecentId and _mostRecentAction, so only one request may be
 * outstanding at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.CrestronThread;
using Newtonsoft.Json;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.PolarBearDesign
{
    public partial class ZentiumBusClient
    {
        /// <summary>
        /// Order in which each stat's registers are read. GetNextStatId steps through this list and
        /// moves to the next stat only after the last entry. Each entry therefore adds one 500 ms
        /// tick per stat to a full cycle, and an entry with no case in RequestUpdate's switch sends
        /// nothing on its tick.
        /// </summary>
        static readonly List<Helper.PollEvent> PollEvents = new List<Helper.PollEvent>
        {
            Helper.PollEvent.OperatingMode,
            Helper.PollEvent.FanMode,
            Helper.PollEvent.FanSpeed,
            Helper.PollEvent.CurrentTemp,
            Helper.PollEvent.SetPoint,
            Helper.PollEvent.Demand,
            Helper.PollEvent.DemandHeating,
            Helper.PollEvent.DemandCooling,
        };
        
        /// <summary>
        /// Latin-1 maps every byte 0-255 to the char with the same code. Binary Modbus frames
        /// therefore pass unchanged through the string-based ComPort.Send and SerialData in both
        /// directions.
        /// </summary>
        static readonly Encoding Encoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Id and register of the frame last put on the wire. ProcessPacket checks the replying
        /// address against the id and picks how to decode the reply data from the register.
        /// </summary>
        byte _mostRecentId;
        RegisterAddress _mostRecentAction;
        
        /// <summary>
        /// Fires UnlockBus 200 ms after each send; that delay is the window a reply has to arrive
        /// before the next frame goes out.
        /// </summary>
        CTimer _txTimer;
        /// <summary>
        /// Count of valid bytes in _rxBuffer. ProcessPacket sets it back to zero on every path, so
        /// each frame starts at index 0.
        /// </summary>
        ushort _rxLength;

        /// <summary>
        /// Fixed 32-byte receive area. ComRxChar drops any bytes that arrive after it is full.
        /// </summary>
        byte[] _rxBuffer = new byte[32];
        
        CTimer _updateTimer;
        CTimer _pollTimer;
        
        /// <summary>
        /// Guards _polledStats between RegisterStat and the poll timer's GetNextStatId.
        /// </summary>
        CCriticalSection _csPolledStats = new CCriticalSection();
        Dictionary<ushort, ZentiumStat> _polledStats = new Dictionary<ushort, ZentiumStat>();
        
        /// <summary>
        /// Starting at CurrentTemp means the first tick advances to the next entry, SetPoint. The
        /// first stat is therefore polled from SetPoint through DemandCooling before the cycle
        /// wraps to OperatingMode on the next stat.
        /// </summary>
        Helper.PollEvent _lastEvent = Helper.PollEvent.CurrentTemp;
        /// <summary>
        /// Zero means no stat has been picked yet; GetNextStatId then takes the first key.
        /// </summary>
        ushort _lastStatId;
        
        
        CCriticalSection _csMessageSend = new CCriticalSection();
        /// <summary>
        /// True while a sent frame's 200 ms window is open. It is read and written only inside
        /// _csMessageSend, so a send and the timer callback cannot both claim the bus.
        /// </summary>
        bool _txLocked;
        
        CrestronQueue<QueuedCommand> _messageQueue;
        
        /// <summary>
        /// Holds everything SendMessageNow needs, so a queued frame can be sent later exactly as if
        /// sent at once.
        /// </summary>
        sealed class QueuedCommand
        {
            public byte Id;
            public RegisterAddress Command;
            public byte[] Payload;
        }        
        
        int _txTimeout = 10;
        
        /// <summary>
        /// One feedback callback per Modbus id; a later registration for the same id replaces the
        /// earlier one.
        /// </summary>
        Dictionary<byte, ZentiumUpdateDelegate> _statUpdateDelegates = new Dictionary<byte, ZentiumUpdateDelegate>();
        
        /// <summary>
        /// Set commands write these values as the low byte of the register, and replies are read
        /// back from data[1].
        /// </summary>
        public enum ZentiumOpMode
        {
            Off = 0x00,
            Auto = 0x01,
            AwayFrost = 0x02,
            HeatOnly = 0x03,
            CoolOnly = 0x04,
        }

        public enum ZentiumFanMode
        {
            Off = 0x00,
            Auto = 0x01,
            Manual = 0x02,
        }

        public enum ZentiumFanSpeed
        {
            Off = 0x00,
            Low = 0x01,
            Medium = 0x02,
            Fast = 0x03,
        }

        /// <summary>
        /// The reply byte is cast directly, so any byte other than these three gives an unnamed
        /// enum value.
        /// </summary>
        public enum ZentiumDemand
        {
            Satisfied = 0x00,
            Heating = 0x01,
            Cooling = 0xFF,
        }
        
        
        
        
        /// <summary>
        /// Console tracing of frames and polls is printed only when the Bus flag is set.
        /// </summary>
        public DebugLevel Debug {get;set;}
        public ushort ComPortNum {get; set;}
        public uint Baud {get;set;}
        
        public ComPort ComRef {get;set;}
        ILogger _log;

        /// <summary>
        /// Opens and configures the serial port, wires the receive handler, and creates the send
        /// queue and both one-shot timers. It returns false when the port is missing, fails to
        /// register, or throws.
        /// </summary>
        public bool RegisterBus(ControlSystem cs, ILogger log)
        {
            _log = log;

            // Unset properties fall back to port 1 and 9600 baud before any checks use them.
            if(ComPortNum == 0)
                ComPortNum = 1;
            
            if(Baud == 0)
                Baud = 9600;

            // Only port numbers from 1 up to the port count pass this check.
            if (!cs.SupportsComPort || ComPortNum > cs.ComPorts.Count)
            {
                log.Log(LogSeverity.Error, "This control system doesn't support the COM specified port required for Zentium");
                return false;
            }

            try
            {
                ComRef = cs.ComPorts[ComPortNum];

                ComRef.Register();
                
                if (!ComRef.Registered)
                {
                    log.Log(LogSeverity.Error, "Failed to register COM port for Zentium");
                    return false;
                }
                else
                {
                    // Both branches use 8 data bits, no parity, 1 stop bit and no handshake; only
                    // the line protocol differs, RS-485 or RS-232.
                    if (ComRef.Supports485)
                    {
                        ComRef.SetComPortSpec(Helper.ResolveBaud(Baud), ComPort.eComDataBits.ComspecDataBits8, ComPort.eComParityType.ComspecParityNone, ComPort.eComStopBits.ComspecStopBits1, ComPort.eComProtocolType.ComspecProtocolRS485, ComPort.eComHardwareHandshakeType.ComspecHardwareHandshakeNone, ComPort.eComSoftwareHandshakeType.ComspecSoftwareHandshakeNone, false);
                    }
                    else
                    {
                        log.Log(LogSeverity.Notice, "The selected Zentium COM port '{0}' doesn't natively support RS-485.  RS-232 will be used, but you MUST use a 3rd-Party converter", ComPortNum);
                        ComRef.SetComPortSpec(Helper.ResolveBaud(Baud), ComPort.eComDataBits.ComspecDataBits8, ComPort.eComParityType.ComspecParityNone, ComPort.eComStopBits.ComspecStopBits1, ComPort.eComProtocolType.ComspecProtocolRS232, ComPort.eComHardwareHandshakeType.ComspecHardwareHandshakeNone, ComPort.eComSoftwareHandshakeType.ComspecSoftwareHandshakeNone, false);
                    }

                    ComRef.SerialDataReceived += ComRxChar;
                    
                    // We're using a simple undelying queue to send the send the Zentium messages one at a time

                    _messageQueue = new CrestronQueue<QueuedCommand>(20);
                    
                    // Both timers are created stopped (Timeout.Infinite) and run only after Reset
                    // is called.
                    _txTimer = new CTimer(UnlockBus, Timeout.Infinite);
                    
                    // Timer to compose a full packet - it gets started and reset each time a character is received.  If it times
                    // out, it's assumed that we've received the whole response from the Zentium
                    
                    _updateTimer = new CTimer(ProcessPacket, Timeout.Infinite);
                }

                log.Log(LogSeverity.Notice, "COM port '{0}' registered for Zentium @ '{1}' Baud", ComPortNum, Baud);
            }
            catch (Exception e)
            {
                log.Log(LogSeverity.Error, "Could not add the COM port for Zentium: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a stat to the poll rotation. A duplicate id is ignored, and the method returns true
        /// in every case.
        /// </summary>
        public bool RegisterStat(ZentiumStat stat)
        {
            try
            {
                _csPolledStats.Enter();

                if (!_polledStats.ContainsKey(stat.Id))
                {
                    _polledStats.Add(stat.Id, stat);

                    // The poll timer is created once, on the first stat, with a 500 ms first delay
                    // and a 500 ms period. RequestUpdate therefore never runs while the dictionary
                    // is empty.
                    if (_pollTimer == null)
                        _pollTimer = new CTimer(RequestUpdate, null, 500, 500);
                }
                
            }
            finally
            {
                _csPolledStats.Leave();
            }

            return true;
        }
        
        /// <summary>
        /// The callback is invoked from ProcessPacket on the receive timer's thread whenever a
        /// reply from this id is decoded.
        /// </summary>
        public void RegisterZentiumFeedback(byte id, ZentiumUpdateDelegate callback)
        {
            if (_statUpdateDelegates.ContainsKey(id))
                _statUpdateDelegates[id] = callback;
            else
                _statUpdateDelegates.Add(id, callback);
        }        
        
        /// <summary>
        /// Sends a frame now if the bus is free, and opens the 200 ms window; otherwise it queues
        /// the frame for UnlockBus. This keeps at most one request outstanding, which ProcessPacket
        /// relies on to match each reply to its request.
        /// </summary>
        void SendMessage(byte id, RegisterAddress action, byte[] msg)
        {
            try
            {
                _csMessageSend.Enter();

                if (!_txLocked)
                {
                    SendMessageNow(id, action, msg);
                    // The timer is started before the lock flag is set. Both steps run inside the
                    // critical section, so UnlockBus cannot act between them.
                    _txTimer.Reset(200);
                    _txLocked = true;
                }
                else
                {
                    if((Debug & DebugLevel.Bus) != 0)
                        CrestronConsole.PrintLine("Zentium Queuing...");

                    QueuedCommand newBusMsg = new QueuedCommand
                    {
                        Id = id,
                        Command = action,
                        Payload = msg
                    };
                    
                    // The queue holds up to 20 frames; with polling every 500 ms and a 200 ms
                    // window, it normally fills only when set commands arrive in bursts.
                    _messageQueue.Enqueue(newBusMsg);
                }

            }
            finally
            {
                _csMessageSend.Leave();
            }
        }
        
        #region Transmit Messages
        
        /// <summary>
        /// Runs when a frame's 200 ms window ends. If a frame is waiting, it is sent and the window
        /// is restarted, so the bus stays locked; the lock is cleared only when the queue is empty.
        /// </summary>
        void UnlockBus(object o)
        {
            try
            {
                _csMessageSend.Enter();
                
                if (_messageQueue.Count > 0)
                {
                    QueuedCommand newBusMsg = _messageQueue.Dequeue();
                    SendMessageNow(newBusMsg.Id, newBusMsg.Command, newBusMsg.Payload);
                    _txTimer.Reset(200);
                }
                else
                {
                    _txLocked = false;
                }
            }
            finally
            {
                _csMessageSend.Leave();
            }
        }

        
        /// <summary>
        /// Records the id and register before sending, so a reply is always decoded against the
        /// frame just sent. Callers must hold _csMessageSend.
        /// </summary>
        void SendMessageNow(byte id, RegisterAddress action, byte[] msg)
        {
            _mostRecentId = id;
            _mostRecentAction = action;

            // Converts the frame to a string byte for byte, because ComPort.Send takes a string.
            string message = Encoding.GetString(msg, 0, msg.Length);

            if ((Debug & DebugLevel.Bus) != 0)
            {
                CrestronConsole.PrintLine("Zentium Sending:");
                
                foreach (byte c in msg)
                    CrestronConsole.Print("[{0:X02}]", c);
                
                CrestronConsole.PrintLine("");
            }

            ComRef.Send(message);
        }
        #endregion Transmit Msgs
        
        #region Handle Rx Messages
        /// <summary>
        /// Appends incoming bytes to _rxBuffer and restarts the 10 ms quiet timer. A frame is
        /// treated as complete only once no byte has arrived for 10 ms.
        /// </summary>
        void ComRxChar(ComPort rxPort, ComPortSerialDataEventArgs args)
        {
            // Add the character, then reset the update timer
            
            byte[] tempBuff = Encoding.GetBytes(args.SerialData);
            
            // Clamps the copy to the free space. For example, with 30 bytes held and 5 arriving,
            // count is 2 and 3 bytes are lost; once the buffer is full, count is 0 and nothing is
            // copied.
            int count = Math.Min(tempBuff.Length, _rxBuffer.Length - _rxLength);
            
            if (count > 0)
            {
                Array.Copy(tempBuff, 0, _rxBuffer, _rxLength, count);
                _rxLength += (ushort)count;
            }
            
            
            // Each received chunk pushes processing back another 10 ms, so a frame split across
            // several events is still handled as one.
            _updateTimer.Reset(10);
        }
        
        /// <summary>
        /// Looks up the callback for the replying id and calls it. Replies from ids with no
        /// callback are dropped, and exceptions thrown by a callback are logged rather than
        /// stopping receive handling.
        /// </summary>
        void HandleBusResponse(byte id, ZentiumUpdateInfo responseInfo)
        {
            // Use the events to call back to the Zentium instance and update
            
            if (_statUpdateDelegates.ContainsKey(id))
            {
                var statCallback = _statUpdateDelegates[id];
                
                try
                {
                    statCallback(responseInfo);
                }
                catch (Exception ex)
                {
                    _log.Log(LogSeverity.Error, "Zentium Bus: Feedback delegate exception: " + ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Runs 10 ms after the last received byte. It decodes _rxBuffer as one Modbus RTU frame,
        /// checks that the sender matches the last request, and then builds a ZentiumUpdateInfo
        /// with only the field for _mostRecentAction set.
        /// </summary>
        void ProcessPacket(object o)
        {
            
            if ((Debug & DebugLevel.Bus) != 0)
            {
                CrestronConsole.PrintLine("Zentium Receiving {0}:", _rxLength);
                for(int ix = 0; ix < _rxLength; ix++)
                    CrestronConsole.Print("[{0:X02}]", _rxBuffer[ix]);
                
                CrestronConsole.PrintLine("");
            }
            
            // OK, we've got a buffer full of characters - let's decode into a modbus packet then send the data back to the correct handler
            
            if (_rxLength > 0)
            {
                byte fromId = 0;
                byte[] data = null;

                
                // Starts as a decode error, so a throwing decode is never mistaken for success.
                var packetResult = ModbusRTU.ReturnCode.MODBUS_PACKET_DECODE_ERROR;
                
                try
                {
                    packetResult = ModbusRTU.DecomposeModbusPacket(_rxBuffer, _rxLength, out fromId, out data);
                }
                catch(Exception ex)
                {
                    _log.Log(LogSeverity.Error, "Error parsing the Modbus packet: " + ex.Message);
                    // The early return skips the reset at the end of the method, so the reset is
                    // repeated here before returning.
                    _rxLength = 0;
                    return;
                }
                
                if (packetResult == ModbusRTU.ReturnCode.MODBUS_SUCCESS)
                {
                    // Replies from any other address are logged and dropped; a late reply that
                    // arrives after the next request has been sent is rejected this way.
                    if (fromId == _mostRecentId)
                    {
                        switch (_mostRecentAction)
                        {
                            case RegisterAddress.OpMode:
                                try
                                {
                                    if (data.Length > 0)
                                    {
                                        // Single-byte modes sit in the low byte of the 16-bit
                                        // register value, so data[1] is used and data[0] is
                                        // ignored.
                                        var opMode = (ZentiumOpMode)data[1];

                                        if ((Debug & DebugLevel.Bus) != 0)
                                            CrestronConsole.PrintLine("Zentium Op Mode: Data[{0}] => {1}, Length = {2}", data[1], opMode, data.Length);
                                        
                                        HandleBusResponse(fromId, new ZentiumUpdateInfo { OpMode = opMode });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling operating mode response: " + ex.Message);
                                }
                                break;
                                
                            case RegisterAddress.FanMode:
                                try
                                {
                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium Fan Mode: Data[{0}] => {1}", data[1], (ZentiumFanMode)data[1]);

                                    HandleBusResponse(fromId, new ZentiumUpdateInfo { FanMode = (ZentiumFanMode)data[1] });
                                    
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling fan mode response: " + ex.Message);
                                }
                                break;
                                
                            case RegisterAddress.FanSpeed:
                                try
                                {

                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium Fan Speed: Data[{0}] => {1}", data[1], (ZentiumFanSpeed)data[1]);

                                    HandleBusResponse(fromId, new ZentiumUpdateInfo { FanSpeed = (ZentiumFanSpeed)data[1] });

                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling fan speed response: " + ex.Message);
                                }
                                break;
                                
                            case RegisterAddress.SetPoint:
                                try
                                {
                                    // Register values are big-endian tenths of a degree. For
                                    // example, bytes 0x00, 0xD7 give 215, reported as 21.5.
                                    int rawSetPoint = (data[0] << 8) + data[1];
                                    
                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium SetPoint: Data[{0},{1}] => {2:0.00}", data[0], data[1], rawSetPoint / 10.0);

                                    // Raw values of 2000 or more (200.0 degrees and up) are not
                                    // passed on.
                                    if (rawSetPoint < 2000)
                                        HandleBusResponse(fromId, new ZentiumUpdateInfo { SetPoint = rawSetPoint / 10.0 });
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling set point response: " + ex.Message);
                                }
                                break;
                            
                            case RegisterAddress.Demand:
                                try
                                {
                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium Demand: Data[{0}] => {1}", data[1], (ZentiumDemand)data[1]);

                                    HandleBusResponse(fromId, new ZentiumUpdateInfo { Demand = (ZentiumDemand)data[1] });
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling demand status response: " + ex.Message);
                                }
                                break;
                                
                            case RegisterAddress.DemandHeating:
                                try
                                {
                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium Heating Demand: Data[{0}] => {1}", data[0], data[0] == 1);

                                    // Only bit 0 of the first data byte is tested, so 0x01 and
                                    // 0x03 both mean demand.
                                    HandleBusResponse(fromId, new ZentiumUpdateInfo { HeatingDemand = (data[0] & 0x01) > 0 });
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling heating relay response: " + ex.Message);
                                }
                                break;
                                
                            case RegisterAddress.DemandCooling:
                                try
                                {
                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium Cooling Demand: Data[{0}] => {1}", data[0], data[0] == 1);
                                    
                                    HandleBusResponse(fromId, new ZentiumUpdateInfo { CoolingDemand = (data[0] & 0x01) > 0 });
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error cooling relay mode response: " + ex.Message);
                                }
                                break;
                                
                            case RegisterAddress.CurrentTemp:
                                try
                                {
                                    // Same big-endian tenths as the set point, but with no range
                                    // limit. For example, 0x01, 0x04 gives 260, reported as 26.0.
                                    int rawTemp = (data[0] << 8) + data[1];
                                    
                                    if ((Debug & DebugLevel.Bus) != 0)
                                        CrestronConsole.PrintLine("Zentium Current Temp: Data[{0},{1}] => {2:0.00}", data[0], data[1], rawTemp / 10.0);

                                    HandleBusResponse(fromId, new ZentiumUpdateInfo { CurrentTemp = rawTemp / 10.0 });
                                }
                                catch (Exception ex)
                                {
                                    _log.Log(LogSeverity.Error, "Error handling temp response: " + ex.Message);
                                }
                                break;
                        }
                    }
                    else
                    {
                        _log.Log(LogSeverity.Error, "Invalid Zentium response: Wrong ID (received {0}, expected {1})", fromId, _mostRecentId);
                    }
                }
                else
                {
                    _log.Log(LogSeverity.Error, "Invalid Zentium response ({0} bytes): {1}", _rxLength, packetResult);
                }
            }
            else
            {
               _log.Log(LogSeverity.Error, "Invalid Zentium response - nothing!");
            }
            
            // Clears the buffer after every packet, valid or not, so the next reply starts at
            // index 0.
            _rxLength = 0;
        }
        #endregion Rx Messages
        #region Polling
        
        /// <summary>
        /// Poll-timer callback that issues one read per tick. GetNextStatId advances the stat and
        /// register first, and the switch sends the matching read for that pair.
        /// </summary>
        void RequestUpdate(object o)
        {
            GetNextStatId();
            
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("Polling: Id# {0} => {1}", _lastStatId, _lastEvent);
            
            switch(_lastEvent)
            {
                case Helper.PollEvent.OperatingMode:
                    GetOpMode(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.FanMode:
                    GetFanMode(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.FanSpeed:
                    GetFanSpeed(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.SetPoint:
                    GetSetPoint(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.CurrentTemp:
                    GetCurrentTemp(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.Demand:
                    GetDemand(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.DemandHeating:
                    GetDemandHeating(_polledStats[_lastStatId]);
                    break;
                    
                case Helper.PollEvent.DemandCooling:
                    GetDemandCooling(_polledStats[_lastStatId]);
                    break;
            }
        }        
  
        #endregion Polling
        
        #region Zentium Specific Commands
        
        
        /// <summary>
        /// Each Get helper builds a one-register read frame (null payload) for the stat's id and
        /// sends it through the shared queue, tagging it with the register so the reply decodes
        /// correctly.
        /// </summary>
        void GetOpMode(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.OpMode, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.OpMode, 1, null, true));
        }
        
        void GetFanMode(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.FanMode, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.FanMode, 1, null, true));
        }
        
        void GetFanSpeed(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.FanSpeed, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.FanSpeed, 1, null, true));
        }
        
        void GetSetPoint(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.SetPoint, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.SetPoint, 1, null, true));
        }
        
        void GetCurrentTemp(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.CurrentTemp, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.CurrentTemp, 1, null, true));
        }
        
        void GetDemand(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.Demand, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.Demand, 1, null, true));
        }
        
        void GetDemandHeating(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.DemandHeating, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.DemandHeating, 1, null, true));
        }

        void GetDemandCooling(ZentiumStat stat)
        {
            SendMessage(stat.Id, RegisterAddress.DemandCooling, ModbusRTU.BuildModbusPacket(stat.Id, (int)RegisterAddress.DemandCooling, 1, null, true));
        }
        
        /// <summary>
        /// Writes the set point as big-endian tenths. For example, 21.5 gives 215, sent as 0x00,
        /// 0xD7; the cast to int truncates, so 21.56 also sends 215.
        /// </summary>
        public void SetZoneSetPoint(byte id, double setPoint)
        {
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("Zentium SETTING SetPoint: Id# {0} <= {1:0.00}", id, setPoint);
            
            SendMessage(id, RegisterAddress.SetPoint, ModbusRTU.BuildModbusPacket(id, (int)RegisterAddress.SetPoint, 1, new byte[] { (byte)(((int)(setPoint * 10)) >> 8), (byte)((int)(setPoint * 10)) }, true));
        }
        
        public void SetOpMode(byte id, ZentiumOpMode opMode)
        {
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("Zentium SETTING OpMode: Id# {0} <= {1}", id, opMode);
            
            // Mode, fan mode and fan speed are written as a 16-bit value whose high byte is 0x00,
            // matching the low-byte read in ProcessPacket.
            SendMessage(id, RegisterAddress.OpMode, ModbusRTU.BuildModbusPacket(id, (int)RegisterAddress.OpMode, 1, new byte[] { 0x00, (byte)opMode }, true));
        }
        
        public void SetFanMode(byte id, ZentiumFanMode fanMode)
        {
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("Zentium SETTING FanMode: Id# {0} <= {1}", id, fanMode);
            
            SendMessage(id, RegisterAddress.FanMode, ModbusRTU.BuildModbusPacket(id, (int)RegisterAddress.FanMode, 1, new byte[] { 0x00, (byte)fanMode }, true));
        }
        
        public void SetFanSpeed(byte id, ZentiumFanSpeed fanSpeed)
        {
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("Zentium SETTING FanSpeed: Id# {0} <= {1}", id, fanSpeed);
            
            SendMessage(id, RegisterAddress.FanSpeed, ModbusRTU.BuildModbusPacket(id, (int)RegisterAddress.FanSpeed, 1, new byte[] { 0x00, (byte)fanSpeed }, true));
        }
        
        #endregion Specials
        #region Utilities
        
        /// <summary>
        /// Advances the poll cursor. It moves to the next PollEvents entry, and after the last
        /// entry it wraps to the first and moves to the next stat, wrapping back to the first stat
        /// after the last one.
        /// </summary>
        void GetNextStatId()
        {
            try
            {
                _csPolledStats.Enter();
                
                // On the first call, the first key is taken as the current stat.
                if (_lastStatId == 0)
                    _lastStatId = _polledStats.Keys.ToArray()[0];
            }
            finally
            {
                _csPolledStats.Leave();
            }
            
            // IndexOf finds the current event's position; one past the last position signals the
            // end of this stat's cycle.
            var nextIx = PollEvents.IndexOf(_lastEvent) + 1;

            if (nextIx == PollEvents.Count)
            {
                _lastEvent = PollEvents[0];
                
                try
                {
                    _csPolledStats.Enter();
                
                    var stats = _polledStats.Values.ToList();
                    // Stats are visited in the order the dictionary enumerates its values. With
                    // stats A and B, after A's DemandCooling the cursor becomes B at
                    // OperatingMode, and after B it returns to A.
                    var curIx = stats.IndexOf(_polledStats[_lastStatId]) + 1;

                    if (curIx == stats.Count)
                        _lastStatId = stats[0].Id;
                    else
                        _lastStatId = stats[curIx].Id;
                }
                finally
                {
                    _csPolledStats.Leave();
                }
            }
            else
                _lastEvent = PollEvents[nextIx];
        }
        #endregion Utilities

    }
}
