/*
 * Keeps a TCP link to a CoolMasterNet gateway, polls it and turns its text status lines into
 * per-unit update objects. A repeating timer reconnects when the socket is down, restarts the
 * asynchronous receive and sends ls2. The replies arrive in DataReceiveCallback, which splits the
 * byte stream at carriage returns and hands each line to CommandResponse. CommandResponse parses
 * unit status lines with a regex and calls the delegate registered for that unit's uid through
 * RegisterCoolMasterFeedback. The public CmZone methods each build one text command and share
 * SendCommand, which drops commands while the socket is not connected.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge.CoolMaster
{
    /// <summary>
    /// A TCP based client that connects to a Coolautomation CoolMasterNet gateway
    /// </summary>
    public class CoolMasterClient
    {
        /// <summary>
        /// Parsed from the sixth field of a status line; any mode word not listed here is reported
        /// as Auto.
        /// </summary>
        public enum CoolMasterOpMode
        {
            Cool =  0,
            Heat =  1,
            Fan =   2,
            Dry =   3,
            Auto =  4
        }

        private CTimer keepAlive;
        private TCPClient client;
        private ILogger parent;
        private string cmIPAddress;
        private ushort cmPort;
        /// <summary>
        /// Number of valid bytes at the start of incomingBuffer; the bytes of a partial line stay
        /// here until the carriage return that ends them arrives.
        /// </summary>
        private int bufferSize;
        /// <summary>
        /// Reassembly buffer of 2048 bytes, separate from the socket's own buffer, so that a line
        /// split across two receives can be joined.
        /// </summary>
        private byte[] incomingBuffer;

        /// <summary>
        /// Keyed by the upper-cased uid, so lookups from parsed lines match whatever case the
        /// caller registered with; it holds one delegate per uid.
        /// </summary>
        private Dictionary<string, CoolMasterUpdateDelegate> callback;

        private DebugLevel debugLevel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ipAddress">IP Address of the CoolMasterNet gateway</param>
        /// <param name="port">Port of the CoolMasterNet gateway</param>
        /// <param name="logger">The class instantiating this object</param>
        public CoolMasterClient(string ipAddress, ushort port, ILogger logger)
        {
            incomingBuffer = new byte[2048];
            callback = new Dictionary<string, CoolMasterUpdateDelegate>();
            parent = logger;
            // A port of 0 selects 10102.
            cmPort = port == 0 ? (ushort)10102 : port;
            cmIPAddress = ipAddress;
            client = new TCPClient(ipAddress, cmPort, 2048);
            client.SocketStatusChange += Client_SocketStatusChange;
            // The constructor never connects; the first connection attempt is made by this timer
            // 20 seconds after construction, and it repeats every 20 seconds.
            keepAlive = new CTimer(KeepAlive, null, 20000, 20000);
        }

        /// <summary>
        /// Debug level for this client instance
        /// </summary>
        public DebugLevel Debug
        {
            get
            {
                return debugLevel;
            }
            set
            {
                debugLevel = value;
            }
        }
        /// <summary>
        /// Timer body that reconnects if needed and then polls. On a failed connect it returns
        /// before SendCommand, so no poll is sent that tick and the next try comes 20 seconds
        /// later.
        /// </summary>
        private void KeepAlive(object t)
        {
            if (client.ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                SocketErrorCodes err = client.ConnectToServer();
                if (err != SocketErrorCodes.SOCKET_OK)
                {
                    parent.Log(LogSeverity.Warning, "Unable to connect to CoolMasterNet on {0}", cmIPAddress);
                    return;
                }
                parent.Log(LogSeverity.Notice, "Connected to CoolMasterNet on {0}", cmIPAddress);
                // Stale bytes from a previous connection are discarded so they cannot be glued
                // onto the first line of the new one.
                bufferSize = 0;
                // The receive is armed here once per connection; DataReceiveCallback re-arms it
                // after each read.
                client.ReceiveDataAsync(DataReceiveCallback);
            }
            SendCommand("ls2");
        }

        /// <summary>
        /// Register a delegate to receive feedback for a CoolMaster Unit
        /// </summary>
        /// <param name="uid">CoolMaster UID</param>
        /// <param name="callback">Feedback Delegate</param>
        public void RegisterCoolMasterFeedback(string uid, CoolMasterUpdateDelegate callback)
        {
            string uidTemp = uid.ToUpper();
            if (this.callback.ContainsKey(uidTemp))
            {
                // Registering the same uid again replaces the earlier delegate rather than adding
                // a second one.
                this.callback[uidTemp] = callback;
            }
            else
            {
                this.callback.Add(uidTemp, callback);
            }
        }
        private void DataReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived)
        {
            // A zero-byte read is logged and returns without re-arming the receive, and the buffer
            // is left as it was.
            if (numberOfBytesReceived == 0)
            {
                parent.Log(LogSeverity.Error, "CoolMaster Receive Timeout!");
                return;
            }
            // If the new bytes would not fit behind what is already buffered, the buffered partial
            // line is dropped. Example: 2000 bytes waiting and 100 arriving gives 2100 > 2048, so
            // bufferSize becomes 0 and the 100 bytes are copied to offset 0.
            if (bufferSize + numberOfBytesReceived > incomingBuffer.Length)
            {
                parent.Log(LogSeverity.Warning, "CoolMaster receive buffer full, discarding {0} bytes", bufferSize);
                bufferSize = 0;
            }
            // Caps the copy at the buffer length in case a single read is larger than 2048 bytes.
            int count = Math.Min(numberOfBytesReceived, incomingBuffer.Length);
            Array.Copy(myTCPClient.IncomingDataBuffer, 0, incomingBuffer, bufferSize, count);
            bufferSize += count;
            int pointer = 0;
            int lastZero = 0;
            string dataString;

            // pointer walks forward across complete lines, and lastZero remembers the position
            // just after the last carriage return found. Example: the buffered bytes A CR B CR C
            // give the lines "A" and "B", lastZero becomes 4, and the trailing C is kept.
            while (FindString(incomingBuffer, bufferSize, ref pointer, out dataString))
            {
                lastZero = pointer;
                CommandResponse(dataString);
            }
            if (lastZero > 0)
            {
                // Shifts the unterminated tail to the front so the next read appends to it; in the
                // example above one byte remains and bufferSize becomes 1.
                Array.Copy(incomingBuffer, lastZero, incomingBuffer, 0, bufferSize - lastZero);
                bufferSize -= lastZero;
            }
            // Re-arms the next read only while connected; after a drop, KeepAlive re-arms it when
            // it reconnects.
            if (client.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                client.ReceiveDataAsync(DataReceiveCallback);

        }

        private void CommandResponse(string returnedData)
        {
            // Removes every leading > prompt character, so a line such as >OK reaches the OK case.
            returnedData = returnedData.TrimStart('>');
            switch (returnedData)
            {
                case "OK":
                    {
                        break;
                    }
                default:
                    {
                        // Needs at least nine whitespace-separated fields, with the first starting
                        // with L and the eighth being - or #; groups 7 and 8 are matched but not
                        // read, and the pattern is not anchored. Example: "L1.100 ON 24C 26C HIGH
                        // COOL OK # 1" yields uid L1.100, on, set point 24, current 26, fan High,
                        // mode Cool and demand true.
                        Regex r = new Regex(@"(L.+?)\s+(.+?)\s+(.+?)\s+(.+?)\s+(.+?)\s+(.+?)\s+(.+?)\s+(-|#)\s+(\d)");
                        Match m = r.Match(returnedData);
                        if (m.Success)
                        {
                            CoolMasterUpdateInfo Update = new CoolMasterUpdateInfo();
                            // Upper-cased so it matches the keys stored by
                            // RegisterCoolMasterFeedback.
                            string key = m.Groups[1].Value.ToUpper();
                            Update.Uid = key;
                            Update.IsOn = m.Groups[2].Value.ToUpper() == "ON";
                            Update.SetPoint = fettle(m.Groups[3].Value);
                            Update.CurrentTemp = fettle(m.Groups[4].Value);
                            // Six gateway speed words collapse onto three values: VLOW and LOW
                            // become Low, MED and AUTO become Medium, and HIGH and TOP become
                            // High. Any other word reads as Off, so FanSpeed.Auto is never
                            // produced here.
                            switch (m.Groups[5].Value.ToUpper())
                            {
                                case "VLOW":
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.Low;
                                        break;
                                    }
                                case "LOW":
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.Low;
                                        break;
                                    }
                                case "MED":
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.Medium;
                                        break;
                                    }
                                case "HIGH":
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.High;
                                        break;
                                    }
                                case "TOP":
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.High;
                                        break;
                                    }
                                case "AUTO":
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.Medium;
                                        break;
                                    }
                                default:
                                    {
                                        Update.FanSpeed = GenericState.FanSpeed.Off;
                                        break;
                                    }
                            }
                            // An unrecognised mode word is reported as Auto, the same as AUTO
                            // itself.
                            switch (m.Groups[6].Value.ToUpper())
                            {
                                case "COOL":
                                    {
                                        Update.OpMode = CoolMasterOpMode.Cool;
                                        break;
                                    }
                                case "HEAT":
                                    {
                                        Update.OpMode = CoolMasterOpMode.Heat;
                                        break;
                                    }
                                case "FAN":
                                    {
                                        Update.OpMode = CoolMasterOpMode.Fan;
                                        break;
                                    }
                                case "DRY":
                                    {
                                        Update.OpMode = CoolMasterOpMode.Dry;
                                        break;
                                    }
                                case "AUTO":
                                    {
                                        Update.OpMode = CoolMasterOpMode.Auto;
                                        break;
                                    }
                                default:
                                    {
                                        Update.OpMode = CoolMasterOpMode.Auto;
                                        break;
                                    }
                            }
                            // Demand is true only when the last field is the digit 1.
                            Update.Demand = m.Groups[9].Value.ToUpper() == "1";
                            // Lines for units with no registered delegate are parsed and then
                            // dropped. The delegate runs inside the receive path, before the next
                            // read is armed, so a slow handler delays the next read.
                            if (callback.ContainsKey(key))
                            {
                                callback[key](Update);
                            }
                        }
                        else if ((Debug & DebugLevel.Bus) != 0)
                        {
                            // Lines that fail the pattern, including the empty ones produced by
                            // consecutive carriage returns, are only printed when the Bus debug
                            // bit is set.
                            CrestronConsole.PrintLine("CoolMaster: ignoring '{0}' [Length {1}]", returnedData, returnedData.Length);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns a temperature field such as 23.5C or 75F into a number by dropping the final unit
        /// letter; the letter is then ignored, so no C/F conversion happens. A field without a
        /// trailing C or F, or one that fails to parse, gives 0. Regex groups are never empty, so
        /// the last-character check always has a character to read.
        /// </summary>
        private double fettle(string input)
        {
            double ret;
            if (input[input.Length - 1] == 'C' || input[input.Length - 1] == 'F')
            {
                try
                {
                    ret = double.Parse(input.Substring(0, input.Length - 1));
                }
                catch
                {
                    ret = 0;
                }
            }
            else
            {
                return 0;
            }
            return ret;
        }
        //Extracts a string terminated with a carriage return from the buffer, buffer can contain more than one string
        private bool FindString(byte[] buffer, int bufferSize, ref int ptr, out string s)
        {
            StringBuilder sb = new StringBuilder();
            // Bytes outside printable ASCII 32 to 126, such as a line feed that follows the
            // previous carriage return, are skipped and do not appear in the returned string.
            while (ptr < bufferSize && buffer[ptr] != 13)  //Carriage Return
            {
                if (buffer[ptr] >= 32 && buffer[ptr] <= 126)
                    sb.Append((char)buffer[ptr]);
                ptr++;
            }
            // On success ptr is left just past the carriage return, ready for the next call. On
            // failure ptr has run to bufferSize, and the caller's lastZero still marks the start
            // of the partial line.
            if (ptr < bufferSize && buffer[ptr] == 13)
            {
                //Found a string
                ptr++;
                s = sb.ToString();
                return true;
            }
            else 
            { 
                s = string.Empty; 
                return false; 
            } //in-complete string received - must be EoS so exit
        }
        private void SendCommand(string command)
        {
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("CoolMaster: Sending Command '{0}'", command);
            if (client.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                // Commands end with a single line feed and are ASCII-encoded. While disconnected
                // they are dropped without retry, though the debug print above still shows them.
                var array = Encoding.ASCII.GetBytes(String.Format("{0}\n", command));
                client.SendData(array, array.Length);
            }
        }
        /// <summary>
        /// Send On Command
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneOn(string uid)
        {
            SendCommand(String.Format("on {0}", uid));
        }
        /// <summary>
        /// Send Off Command
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneOff(string uid)
        {
            SendCommand(String.Format("off {0}", uid));
        }
        /// <summary>
        /// Set Unit Op Mode to Cool
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneCool(string uid)
        {
            SendCommand(String.Format("cool {0}", uid));
        }
        /// <summary>
        /// Set Unit Op Mode to Heat
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneHeat(string uid)
        {
            SendCommand(String.Format("heat {0}", uid));
        }
        /// <summary>
        /// Set Unit Op Mode to Fan
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneFan(string uid)
        {
            SendCommand(String.Format("fan {0}", uid));
        }
        /// <summary>
        /// Set Unit Op Mode to Dry
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneDry(string uid)
        {
            SendCommand(String.Format("dry {0}", uid));
        }
        /// <summary>
        /// Set Unit Op Mode to Auto
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneAuto(string uid)
        {
            SendCommand(String.Format("auto {0}", uid));
        }
        /// <summary>
        /// Set Temperature
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        /// <param name="temp">Temp Setting</param>
        public void CmZoneTemp(string uid, double temp)
        {
            // The set point is sent with one decimal place; for example, 21 becomes "temp <uid>
            // 21.0".
            SendCommand(String.Format("temp {0} {1:0.0}", uid, temp));
        }
        /// <summary>
        /// Set Fan Speed
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        /// <param name="fsp">Fan Speed</param>
        public void CmZoneFanSpeed(string uid, GenericState.FanSpeed fsp)
        {
            // The enum value is cast to a character, so the GenericState.FanSpeed numbers act as
            // character codes: High (104) is sent as h and Low (108) as l.
            SendCommand(String.Format("fspeed {0} {1}", uid, (char)fsp));
        }
        /// <summary>
        /// Force a status update on a unit
        /// </summary>
        /// <param name="uid">CoolMaster Unit UID</param>
        public void CmZoneStatus(string uid)
        {
            // The reply comes back as a status line through DataReceiveCallback and reaches the
            // unit's registered delegate in the same way as a regular poll.
            SendCommand(String.Format("ls2 {0}", uid));
        }

        /// <summary>
        /// Only traces status changes; reconnection is left to KeepAlive.
        /// </summary>
        private void Client_SocketStatusChange(TCPClient myTCPClient, SocketStatus clientSocketStatus)
        {
            if ((Debug & DebugLevel.Bus) != 0)
                CrestronConsole.PrintLine("CoolMaster: Status Changed: {0}", clientSocketStatus);
        }
    }
}
