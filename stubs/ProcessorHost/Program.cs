// Stand-in for the Crestron control processor: loads the program (creates ControlSystem, calls
// InitializeSystem), then runs console commands read from standard input. BACLIST and
// BACWRITE <instance> <value> play a BACnet client such as Crestron Home. When the input ends the
// program status Stopping is raised.
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Zenvatix.SimplSharpPro.CrestronHomeBridge;

ControlSystem program = new ControlSystem();
program.InitializeSystem();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] bits = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (bits.Length == 0)
        continue;

    BACnetDevice device = program.ControllerBACnetDevice;
    if (bits[0].Equals("BACLIST", StringComparison.OrdinalIgnoreCase))
    {
        CrestronConsole.PrintLine("BACnet device {0} '{1}' port {2}, registered: {3}", device.InstanceId, device.Name, device.Port, device.Registered);
        foreach (BACnetHostAnalogInputObject obj in device.HostDevice.Objects())
            CrestronConsole.PrintLine("{0,6} | {1,-40} | {2}", obj.InstanceId, obj.Name, obj.PresentValue.Value);
    }
    else if (bits[0].Equals("BACWRITE", StringComparison.OrdinalIgnoreCase))
    {
        uint instance, value;
        BACnetHostAnalogInputObject obj = null;
        if (bits.Length == 3 && uint.TryParse(bits[1], out instance) && uint.TryParse(bits[2], out value)
            && (obj = device.HostDevice.BACnetAnalogInputObjects[instance]) != null)
        {
            obj.ClientWrite(value);
            CrestronConsole.PrintLine("BACnet write {0} <= {1}", instance, value);
        }
        else
            CrestronConsole.PrintLine("BACWRITE <instance> <value>: no such object");
    }
    else if (!CrestronConsole.RunCommand(line))
        CrestronConsole.PrintLine("Bad or Incomplete Command");
    CrestronConsole.PrintLine("CP4>");
}

CrestronEnvironment.RaiseProgramStatus(eProgramStatusEventType.Stopping);
CrestronConsole.PrintLine("Program stopped; BACnet device registered: {0}", program.ControllerBACnetDevice.Registered);
