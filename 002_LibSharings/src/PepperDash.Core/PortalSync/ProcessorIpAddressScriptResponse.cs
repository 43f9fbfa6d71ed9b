using System;
using Crestron.SimplSharp;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Reports the processor's IP address
    /// </summary>
    public class ProcessorIpAddressScriptResponse : PortalScriptResponse
    {
        /// <summary>
        /// Sets the value to the current IP address
        /// </summary>
        public override void Run(IBasicCommunication client, Action completedCallback)
        {
            // Adapter 0 is read and Success is set to true whatever the lookup returns; client is
            // not used.
            Value = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
            Success = true;
            completedCallback();
        }
    }
}
