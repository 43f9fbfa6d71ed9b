using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// The processor's IP table, read from its console
    /// </summary>
    public class ConsoleWhoIpMapResult
    {
        public List<IpIdEntry> IpIdEntries { get; private set; }

        public ConsoleWhoIpMapResult()
        {
            IpIdEntries = new List<IpIdEntry>();
            string response = null;
            // If the console command fails, the list stays empty.
            if (!CrestronConsole.SendControlSystemCommand("ipt", ref response))
                return;
            // Rows need a hex IP ID first and the address in the last column. Other rows are
            // skipped. "1A" becomes 26, and an ID above FFFF throws.
            foreach (Match m in Regex.Matches(response, @"^\s*([0-9A-Fa-f]+)\s*\|.*\|\s*(\S+)\s*$", RegexOptions.Multiline))
            {
                IpIdEntries.Add(new IpIdEntry { IpId = Convert.ToUInt16(m.Groups[1].Value, 16), Address = m.Groups[2].Value });
            }
        }
    }

    /// <summary>
    /// One IP ID and the address it maps to
    /// </summary>
    public class IpIdEntry
    {
        public ushort IpId { get; set; }
        public string Address { get; set; }
    }
}
