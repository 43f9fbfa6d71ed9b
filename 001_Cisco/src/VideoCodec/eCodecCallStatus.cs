/*
 * Names the states a video codec call can be in, with no behavior attached.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using PepperDash.Core;
using PepperDash.Essentials.Core;

namespace PepperDash.Essentials.Devices.Common.VideoCodec
{
    public enum eCodecCallStatus
    {
        /// <summary>
        /// Implicitly zero, so an unset field of this type reads as Dialing.
        /// </summary>
        Dialing,
        Established,
        Incoming
    }
}
