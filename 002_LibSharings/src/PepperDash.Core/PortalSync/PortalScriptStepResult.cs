using System;
using Newtonsoft.Json;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// The result of one step of a device's script
    /// </summary>
    public class PortalScriptStepResult
    {
        /// <summary>
        /// Chosen from step.Command in the constructor and set in every branch.
        /// </summary>
        [JsonIgnore]
        public PortalScriptResponse Response { get; private set; }

        [JsonIgnore]
        public bool Completed { get; private set; }

        /// <summary>
        /// These read through to Response, so they show its state at the time of serialization.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get { return Response.Value; } }

        [JsonProperty("success")]
        public bool Success { get { return Response.Success; } }

        [JsonProperty("error")]
        public string Error { get { return Response.Error; } }

        public PortalScriptStepResult(PortalScriptDevice dev, PortalScriptStep step)
        {
            // Command names are matched exactly and are case-sensitive.
            switch (step.Command)
            {
                case "processorFirmwareVersion":
                    Response = new ProcessorFirmwareVersionScriptResponse();
                    break;
                case "processorIpAddress":
                    Response = new ProcessorIpAddressScriptResponse();
                    break;
                case "processorSerialNumber":
                    Response = new ProcessorSerialNumberScriptResponse();
                    break;
                case "firmwareVersion":
                    Response = new FirmwareVersionCommandCycleResponse(dev, step);
                    break;
                case "touchpanelProject":
                    Response = new TouchpanelProjectCommandCycleResponse(dev, step);
                    break;
                case "commandCycle":
                    Response = new CommandCycleScriptResponse(dev, step);
                    break;
                default:
                    // This response's Run calls back at once, so an unknown command still
                    // completes and the device moves on.
                    Response = new PortalScriptResponse { Error = string.Format("Unknown command '{0}'", step.Command) };
                    break;
            }
        }

        /// <summary>
        /// Runs the step's response, marks the step completed and calls back
        /// </summary>
        public void Run(IBasicCommunication client, Action completedCallback)
        {
            Response.Run(client, () =>
            {
                // Completed is set before the callback, because the device checks every step's
                // Completed inside it.
                Completed = true;
                completedCallback();
            });
        }
    }
}
