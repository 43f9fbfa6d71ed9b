// Runs a portal script (a JSON file) and prints the results as JSON when the script completes.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using PepperDash.Core.PortalSync;

var script = JsonConvert.DeserializeObject<PortalScript>(File.ReadAllText(args.Length > 0 ? args[0] : "script.json"));
var result = new PortalScriptResult(script);
var done = new ManualResetEvent(false);

result.StartRunTime = DateTime.Now;
result.Run(() =>
{
    result.EndRunTime = DateTime.Now;
    Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
    done.Set();
});
done.WaitOne();
