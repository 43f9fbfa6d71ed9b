using Crestron.SimplSharp;

namespace PepperDash.Core
{
    /// <summary>
    /// Debug output to the processor console
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Prints a message to the console
        /// </summary>
        public static void Console(uint level, string format, params object[] items)
        {
            CrestronConsole.PrintLine("[" + level + "] " + format, items);
        }

        /// <summary>
        /// Prints a message to the console and writes it to the error log
        /// </summary>
        public static void ConsoleWithLog(uint level, string format, params object[] items)
        {
            ErrorLog.Notice("[" + level + "] " + format, items);
        }
    }
}
