/*
 * Reads the processor serial number by running the "ver" console command, capturing the text after
 * "#" inside its bracketed version section, and converting it from hexadecimal to decimal. If the
 * regex finds no match or the conversion fails, the error message is stored in both Value and
 * Error instead.
 */
using System;
using System.Text.RegularExpressions;

using Crestron.SimplSharp;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Reports the processor's serial number
    /// </summary>
    public class ProcessorSerialNumberScriptResponse : PortalScriptResponse
    {
        /// <summary>
        /// Reads the serial number from the "ver" console command
        /// </summary>
        public override void Run(IBasicCommunication client, Action completedCallback)
        {
            string response = null;
            CrestronConsole.SendControlSystemCommand("ver", ref response);
            Match m = Regex.Match(response, @".* \[v.*\(.*\), #(.*)\]");
            if (m.Success)
            {
                try
                {
                    // Parses as base 16, so a captured "1A" becomes "26".
                    Value = Convert.ToInt64(m.Groups[1].Value, 16).ToString();
                    Success = true;
                }
                catch (Exception)
                {
                    Value = String.Format("Parse Error '{0}'",m.Groups[1].Value);
                    Error = Value;
                    Success = false;
                }
            }
            else
            {
                Value = String.Format("Command response error");
                Error = Value;
                Success = false;
            }
            // Runs on every path, whether the read succeeded or failed.
            completedCallback();
        }
    }
}
