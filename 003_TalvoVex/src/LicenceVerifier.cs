/*
 * Checks a licence string against codes derived from the processor. The serial number parsed from
 * the "ver" console output and the MAC address of adapter 0 are each combined with a product label
 * and a site id, hashed with MD5 and formatted as grouped letters. A match against either code
 * accepts the licence. If neither identifier can be read, verification stops with false, and every
 * other failure also returns false.
 */
using System;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography;
using System.Text.RegularExpressions;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    internal static class LicenceVerifier
    {

        internal static string ComputeLicenceCode(string input)
        {
            int i;
            string result;

            // Each of the 32 nibbles of the 16-byte MD5 hash picks one of the 16 letters in
            // validChars. Even positions take a byte's high nibble and odd positions its low
            // nibble, so byte 0x3A yields validChars[3] and then validChars[10].
            MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);

            byte[] hash = md5.ComputeHash(inputBytes);

            char[] validChars = { 'A', 'C', 'E', 'G', 'J', 'L', 'N', 'P', 'R', 'T', 'V', 'X', 'B', 'D', 'F', 'H' };

            result = string.Empty;
            for (i = 0; i < 32; i++)
            {
                result += validChars[((i % 2 == 0) ? (hash[i / 2] >> 4) : (hash[i / 2] & 15))];
                // A hyphen follows every fourth letter except the last, giving eight groups of
                // four: 39 characters in all.
                if ((i % 4 == 3) && (i != 31))
                { result = result + "-"; };
            };

            return result;
        }


        internal static bool VerifyLicence(string whatami, string siteId, string licence)
        {

            string ProcessorId = String.Empty;
            string ProcessorMac = String.Empty;

            // Get Processor Serial
            try
            {
                string response = string.Empty;
                // The serial is the text between a '#' and the closing ']' inside square brackets.
                // If the command fails or the pattern does not match, ProcessorId stays empty.
                if (CrestronConsole.SendControlSystemCommand("ver", ref response) == true)
                {
                    // version information contains "Processor Serial #: " but it's easier to search for # instead
                    System.Text.RegularExpressions.Regex asr = new System.Text.RegularExpressions.Regex(".+?\\[.+#(.+?)\\]");
                    System.Text.RegularExpressions.Match result = asr.Match(response);
                    if (result.Success == true)
                    {
                        ProcessorId = result.Groups[1].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // We we're unable to resolve the Processor ID - log the error but don't give up yet.
                ErrorLog.Warn("{0}: Unable to resolve processor serial number: {1}", whatami, ex.Message);
            }

            // Get Processor MAC address of adapter 0
            try
            {
                // The MAC is lowercased and stripped of dots, hyphens and colons, e.g.
                // AA:BB:CC:11:22:33 becomes aabbcc112233, so the punctuation style does not change
                // the seed.
                ProcessorMac = (string)CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, (short)0);
                ProcessorMac = ProcessorMac.ToLower();
                ProcessorMac = ProcessorMac.Replace(".", string.Empty);
                ProcessorMac = ProcessorMac.Replace("-", string.Empty);
                ProcessorMac = ProcessorMac.Replace(":", string.Empty);
            }
            catch (Exception ex)
            {
                // We we're unable to resolve the MAC address - log the error but don't give up yet.
                ErrorLog.Warn("{0}: Unable to resolve processor MAC address: {1}", whatami, ex.Message);
            }

            
            if (string.IsNullOrEmpty(ProcessorId) && string.IsNullOrEmpty(ProcessorMac))
            {
                ErrorLog.Error("{0}: Cannot verify licence [{1}] - unable to continue", whatami, licence);
                return false;
            }

            try
            {
                // Each seed joins product label, identifier and site id in that order, all
                // lowercased, with the label and site id trimmed.
                string serialSeed = String.Format("{0}{1}{2}", whatami.ToLower().Trim(), ProcessorId.ToLower(), siteId.ToLower().Trim());
                string checksum1 = LicenceVerifier.ComputeLicenceCode(serialSeed);

                string macSeed = String.Format("{0}{1}{2}", whatami.ToLower().Trim(), ProcessorMac.ToLower(), siteId.ToLower().Trim());
                string checksum3 = LicenceVerifier.ComputeLicenceCode(macSeed);


                // The supplied licence is uppercased before comparing, so letter case does not
                // matter. The serial-based code is tried first, then the MAC-based one.
                if (checksum1 == licence.ToUpper())
                {
                    ErrorLog.Notice("{0}: Licence verification successful against processor serial number", whatami);
                    return true;
                }
                else if (checksum3 == licence.ToUpper())
                {
                    ErrorLog.Notice("{0}: Licence verification successful against processor MAC address", whatami);
                    return true;
                }
                else
                {
                    ErrorLog.Error("{0}: Licence verification failed [{1}] for MAC address {2}", whatami, licence, ProcessorMac);

                }
            }
            catch (Exception ex)
            {
                ErrorLog.Error("{0}: Licence verification failed [{1}] for MAC address {2}: {3}", whatami, licence, ProcessorMac, ex.Message);
                //Some unknown error.
            }


            return false;
        }


    }
}
