using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PepperDash.Core.PortalSync;
using PepperDash.Essentials.Core;
using System;

namespace PepperDash.Core.PortalSync
{
    /// <summary>
    /// Configuration for a Step.  Contained in the Device configuration
    /// </summary>
    public class PortalScriptStep
    {
        /// <summary>
        /// Friendly name of the step
        /// </summary>
        [JsonProperty("command")]
        public string Command { get; set; }

        /// <summary>
        /// The raw parameters of this step
        /// </summary>
        [JsonProperty("parameters")]
        public JRaw Parameters { get; set; }

        /// <summary>
        /// Deserializes the Parameters JRaw object into the passed in type
        /// </summary>
        /// <typeparam name="T">Type to Convert data to</typeparam>
        /// <returns></returns>
        public T GetParameters<T>() where T: StepParameters
        {
            // Only these three parameter types are handled; any other T returns default, which is
            // null for these reference types.
            if (typeof(T) == typeof(FilePathStepParameters))
            {
                // The cast goes through object because a concrete type cannot be converted to T
                // directly.
                return (T)(object)JsonConvert.DeserializeObject<FilePathStepParameters>(Parameters.ToString());
            }
            else if (typeof(T) == typeof(ProcessorCommandStepParameters))
            {
                return (T)(object)JsonConvert.DeserializeObject<ProcessorCommandStepParameters>(Parameters.ToString());
            }
            else if(typeof(T) == typeof(ProgramFileStepParameters))
            {
                return (T)(object)JsonConvert.DeserializeObject<ProgramFileStepParameters>(Parameters.ToString());
            }
            else
            {
                return default(T);
            }
        }
    }

    public class FilePathStepParameters : StepParameters
    {
        /// <summary>
        /// The JSON key "user_file" binds to Path, so the property name does not match the payload.
        /// </summary>
        [JsonProperty("user_file")]
        public string Path { get; set; }
    }

    public class ProcessorCommandStepParameters : StepParameters
    {
        /// <summary>
        /// With no JsonProperty attribute, Json.NET binds this by its own name.
        /// </summary>
        public string CommandString { get; set; }
    }
}
