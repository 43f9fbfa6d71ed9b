// Stand-in for the Crestron SIMPL# SDK (Crestron.SimplSharp and its sub-namespaces) and the processor
// it runs on. Processor paths live under the folder named by CRESTRON_ROOT; the processor's identity
// (ver line, firmware) is fixed here, its MAC and IP address are this machine's own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Crestron.SimplSharp
{
    public static class ErrorLog
    {
        /// <summary>
        /// Every level is printed to the console here through CrestronConsole, while Crestron's
        /// ErrorLog writes to the processor's error log.
        /// </summary>
        public static void Notice(string msg, params object[] args) { Write("Notice", msg, args); }
        public static void Warn(string msg, params object[] args) { Write("Warning", msg, args); }
        public static void Error(string msg, params object[] args) { Write("Error", msg, args); }

        static void Write(string level, string msg, object[] args)
        {
            CrestronConsole.PrintLine(level + ": " + CrestronConsole.Format(msg, args));
        }
    }

    public enum ConsoleAccessLevelEnum { AccessAdministrator, AccessOperator, AccessProgrammer }

    public delegate void SimplSharpProConsoleCmdFunction(string cmdParameters);

    public static class CrestronConsole
    {
        static readonly object printLock = new object();
        static readonly Dictionary<string, SimplSharpProConsoleCmdFunction> commands =
            new Dictionary<string, SimplSharpProConsoleCmdFunction>(StringComparer.OrdinalIgnoreCase);

        internal static string Format(string msg, object[] args)
        {
            return args == null || args.Length == 0 ? msg : string.Format(msg, args);
        }

        public static void Print(string msg, params object[] args)
        {
            lock (printLock) { Console.Write(Format(msg, args)); }
        }

        public static void PrintLine(string msg, params object[] args)
        {
            lock (printLock) { Console.WriteLine(Format(msg, args)); }
        }

        public static bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction function, string name, string help, ConsoleAccessLevelEnum level)
        {
            // The help text and access level are dropped and true is returned; on a processor the
            // console lists the help text and the level limits who may run the command.
            lock (commands) { commands[name] = function; }
            return true;
        }

        /// <summary>Stand-in: runs a console line against the registered commands; false when none matches.</summary>
        public static bool RunCommand(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2);
            SimplSharpProConsoleCmdFunction function;
            lock (commands)
            {
                if (!commands.TryGetValue(parts[0], out function))
                    return false;
            }
            try
            {
                function(parts.Length > 1 ? parts[1].Trim() : string.Empty);
            }
            catch (Exception ex)
            {
                PrintLine("Exception in console command '{0}': {1}", parts[0], ex);
            }
            return true;
        }

        /// <summary>Answers the processor's own console: "ver" and the IP table ("ipt", from CRESTRON_IPTABLE as ID=address pairs).</summary>
        public static bool SendControlSystemCommand(string command, ref string response)
        {
            // Only "ver" and "ipt" get answers here, built from fixed values and CRESTRON_IPTABLE,
            // with every entry shown as an online gateway on one port; a processor answers its
            // whole console command set.
            switch (command.Trim().ToLower())
            {
                case "ver":
                    response = Processor.VersionLine;
                    return true;
                case "ipt":
                    StringBuilder sb = new StringBuilder("CIP_ID |Type    |Status    |DevID   |Port   |IP Address/SiteName\r\n");
                    foreach (string pair in (Environment.GetEnvironmentVariable("CRESTRON_IPTABLE") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] kv = pair.Split('=');
                        sb.AppendFormat("{0,6} |Gway    |ONLINE    |        |41794  |{1}\r\n", kv[0].Trim(), kv[1].Trim());
                    }
                    response = sb.ToString();
                    return true;
            }
            response = "Bad or Incomplete Command";
            return false;
        }
    }

    /// <summary>Stand-in: the processor's identity and its file system root.</summary>
    public static class Processor
    {
        public const string Tsid = "1F2E3D4C";
        public const string Firmware = "2.8001.00041";
        public static readonly string VersionLine = "CP4 Cntrl Eng [v" + Firmware + " (Oct 12 2026), #" + Tsid + "] @E-" + Mac().Replace(":", "").ToLower();

        public static string MapPath(string path)
        {
            string root = Environment.GetEnvironmentVariable("CRESTRON_ROOT") ?? ".";
            return System.IO.Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
        }

        static NetworkInterface Lan()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                ?? NetworkInterface.GetAllNetworkInterfaces().First();
        }

        internal static string Mac()
        {
            return string.Join(":", Lan().GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
        }

        internal static string IpAddress()
        {
            var address = Lan().GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? "0.0.0.0" : address.Address.ToString();
        }
    }

    public static class InitialParametersClass
    {
        public static string FirmwareVersion { get { return Processor.Firmware; } }
    }

    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_CURRENT_IP_ADDRESS, GET_MAC_ADDRESS }

        /// <summary>
        /// The adapter argument is ignored, so both adapters report this machine's own address; on
        /// a processor it picks which adapter is read.
        /// </summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            return parameter == ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS ? Processor.Mac() : Processor.IpAddress();
        }
    }

    public enum eSystemEventType { DiskInserted, DiskRemoved, Rebooting }
    public enum eProgramStatusEventType { Stopping, Paused, Resumed }
    public enum eEthernetEventType { LinkDown, LinkUp }
    public enum EthernetAdapterType { EthernetLANAdapter, EthernetCSAdapter }

    public class EthernetEventArgs : EventArgs
    {
        public eEthernetEventType EthernetEventType { get; set; }
        public EthernetAdapterType EthernetAdapter { get; set; }
    }

    public delegate void SystemEventHandler(eSystemEventType systemEventType);
    public delegate void ProgramStatusEventHandler(eProgramStatusEventType programEventType);
    public delegate void EthernetEventHandler(EthernetEventArgs ethernetEventArgs);

    public static class CrestronEnvironment
    {
        /// <summary>
        /// SystemEventHandler and EthernetEventHandler are never raised here, and
        /// ProgramStatusEventHandler only through RaiseProgramStatus; a processor raises them on
        /// its own system, program and link events.
        /// </summary>
        public static event SystemEventHandler SystemEventHandler;
        public static event ProgramStatusEventHandler ProgramStatusEventHandler;
        public static event EthernetEventHandler EthernetEventHandler;

        /// <summary>Stand-in: raised by the processor host when the program stops.</summary>
        public static void RaiseProgramStatus(eProgramStatusEventType status)
        {
            var handler = ProgramStatusEventHandler;
            if (handler != null)
                handler(status);
        }

        public static string ConvertTSIDToSerialNumber(string tsid)
        {
            return Convert.ToInt64(tsid, 16).ToString();
        }

        public static void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }
    }

    public static class Timeout
    {
        public const int Infinite = -1;
    }

    public delegate void CTimerCallbackFunction(object userSpecific);

    public class CTimer : IDisposable
    {
        readonly System.Threading.Timer timer;
        readonly CTimerCallbackFunction callback;
        readonly object userObject;

        public CTimer(CTimerCallbackFunction callback, long dueTime) : this(callback, null, dueTime, Timeout.Infinite) { }
        public CTimer(CTimerCallbackFunction callback, object userObject, long dueTime) : this(callback, userObject, dueTime, Timeout.Infinite) { }

        public CTimer(CTimerCallbackFunction callback, object userObject, long dueTime, long repeatPeriod)
        {
            this.callback = callback;
            this.userObject = userObject;
            timer = new System.Threading.Timer(Fire, null, dueTime, repeatPeriod);
        }

        void Fire(object state)
        {
            try
            {
                callback(userObject);
            }
            catch (Exception ex)
            {
                ErrorLog.Error("Exception in CTimer callback: {0}", ex.Message);
            }
        }

        public void Reset(long dueTime) { Reset(dueTime, Timeout.Infinite); }
        public void Reset(long dueTime, long repeatPeriod) { try { timer.Change(dueTime, repeatPeriod); } catch (ObjectDisposedException) { } }
        public void Stop() { Reset(Timeout.Infinite); }
        public void Dispose() { timer.Dispose(); }
    }

    public class CCriticalSection
    {
        readonly object sync = new object();
        public void Enter() { System.Threading.Monitor.Enter(sync); }
        public void Leave() { System.Threading.Monitor.Exit(sync); }
    }

    public class CrestronQueue<T>
    {
        readonly Queue<T> queue = new Queue<T>();
        readonly int capacity;

        public CrestronQueue(int capacity) { this.capacity = capacity; }

        public int Count { get { lock (queue) { return queue.Count; } } }

        public bool Enqueue(T item)
        {
            lock (queue)
            {
                if (queue.Count >= capacity)
                    return false;
                queue.Enqueue(item);
                return true;
            }
        }

        public T Dequeue() { lock (queue) { return queue.Dequeue(); } }
    }

    public class SimplSharpString
    {
        readonly string value;
        public SimplSharpString(string s) { value = s; }
        public override string ToString() { return value; }
    }

    public delegate void CrestronSharpHelperDelegate(object userObject);

    public static class CrestronInvoke
    {
        public static void BeginInvoke(CrestronSharpHelperDelegate callback, object userObject = null)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o => callback(o), userObject);
        }
    }
}

namespace Crestron.SimplSharp.CrestronIO
{
    public class Stream : System.IO.MemoryStream
    {
        public Stream(byte[] data) : base(data) { }
    }

    public class StreamReader : System.IO.StreamReader
    {
        public StreamReader(Stream stream) : base(stream) { }
    }

    public static class File
    {
        public static bool Exists(string path) { return System.IO.File.Exists(Processor.MapPath(path)); }
        public static string ReadToEnd(string path, Encoding encoding) { return System.IO.File.ReadAllText(Processor.MapPath(path), encoding); }
    }
}

namespace Crestron.SimplSharp.Cryptography
{
    public class MD5
    {
        public static MD5 Create() { return new MD5(); }
        public byte[] ComputeHash(byte[] input) { return System.Security.Cryptography.MD5.HashData(input); }
    }
}

namespace Crestron.SimplSharp.Reflection
{
    public class Assembly
    {
        readonly System.Reflection.Assembly assembly;

        Assembly(System.Reflection.Assembly assembly) { this.assembly = assembly; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Assembly GetExecutingAssembly() { return new Assembly(System.Reflection.Assembly.GetCallingAssembly()); }

        public System.Reflection.AssemblyName GetName() { return assembly.GetName(); }

        public CrestronIO.Stream GetManifestResourceStream(string name)
        {
            using (var s = assembly.GetManifestResourceStream(name))
            {
                if (s == null)
                    return null;
                var copy = new System.IO.MemoryStream();
                s.CopyTo(copy);
                return new CrestronIO.Stream(copy.ToArray());
            }
        }
    }
}
