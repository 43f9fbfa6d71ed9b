using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using PepperDash.Core;
using PepperDash.Essentials.Core;
using PepperDash.Essentials.Core.Config;

namespace PepperDash.Essentials.Devices.Common.VideoCodec
{
    public enum eCodecCallStatus
    {
        Dialing,
        Established,
        Incoming
    }
}
