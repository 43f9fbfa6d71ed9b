using System;
using Crestron.SimplSharp;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Reports the processor's firmware version
    /// </summary>
    public class ProcessorFirmwareVersionScriptResponse : PortalScriptResponse
    {
        /// <summary>
        /// Sets the value to the firmware version
        /// </summary>
        public override void Run(IBasicCommunication client, Action completedCallback)
        {
            // The value comes from the control system itself, so no command is sent and client is
            // not used.
            Value = InitialParametersClass.FirmwareVersion;
            Success = true;
            completedCallback();
        }
    }
}
