using System;
using Newtonsoft.Json;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// The value a step reports, or its error
    /// </summary>
    public class PortalScriptResponse
    {
        /// <summary>
        /// These three fields are what a step reports, under lowercase JSON names.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Fills in the response, then calls back
        /// </summary>
        public virtual void Run(IBasicCommunication client, Action completedCallback)
        {
            // The base type only calls back. Success stays false, Value stays null, and Error
            // keeps whatever was set at construction.
            completedCallback();
        }
    }

    /// <summary>
    /// Base of the parameter types a step can carry
    /// </summary>
    public class StepParameters
    {
    }

    /// <summary>
    /// Parameters of a step about a program file in a program slot
    /// </summary>
    public class ProgramFileStepParameters : StepParameters
    {
        [JsonProperty("slot")]
        public int Slot { get; set; }

        [JsonProperty("program_file")]
        public string Path { get; set; }
    }

    /// <summary>
    /// The processor's program registration
    /// </summary>
    public class ProcessorProgReg
    {
    }

    /// <summary>
    /// The portal sync client
    /// </summary>
    public class PepperDashPortalSyncClient
    {
        /// <summary>
        /// True when the client runs in test mode
        /// </summary>
        public bool TestMode { get; set; }
    }
}
