using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace Tests
{
    /// <summary>Runs the program on the processor host stand-in, as README starts it, and reads what it prints.</summary>
    sealed class ProcessorHost : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();
        /// <summary>
        /// Each host gets its own root, so hosts never share an NVRAM config.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "chb-" + Guid.NewGuid().ToString("N"));

        public ProcessorHost(object config, params string[] environment)
        {
            Directory.CreateDirectory(Path.Combine(Root, "NVRAM"));
            if (config != null)
                File.WriteAllText(Path.Combine(Root, "NVRAM", "chbconfig.json"), config as string ?? JsonConvert.SerializeObject(config));
            var start = new ProcessStartInfo("dotnet", "ProcessorHost.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["CRESTRON_ROOT"] = Root;
            foreach (string pair in environment)
                start.Environment[pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
            process = Process.Start(start);
            // Null data marks the end of output and is not stored. PulseAll wakes any WaitFor
            // blocked on the list.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.BeginOutputReadLine();
        }

        public string Output { get { lock (lines) { return string.Join("\n", lines); } } }

        /// <summary>Waits for a printed line matching the pattern, from the given line on.</summary>
        public string WaitFor(string pattern, int seconds = 30, int from = 0)
        {
            // The lock is held while matching. Monitor.Wait releases it so the output handler can
            // add lines.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (lines)
            {
                while (true)
                {
                    string hit = lines.Skip(from).FirstOrDefault(l => Regex.IsMatch(l, pattern));
                    if (hit != null)
                        return hit;
                    if (DateTime.Now > end)
                        throw new TimeoutException("No line matching '" + pattern + "' in:\n" + string.Join("\n", lines));
                    // The 200 ms limit re-checks the deadline even when nothing is printed.
                    Monitor.Wait(lines, 200);
                }
            }
        }

        /// <summary>Types a console command and returns what it printed up to the next prompt.</summary>
        public List<string> Run(string command)
        {
            int from;
            // The count is taken before the command is written, so only the prompt that answers
            // this command ends the wait.
            lock (lines) { from = lines.Count; }
            process.StandardInput.WriteLine(command);
            WaitFor("^CP4>$", 30, from);
            // Lines printed in the background before the prompt are returned along with the reply.
            lock (lines) { return lines.Skip(from).TakeWhile(l => l != "CP4>").ToList(); }
        }

        /// <summary>The BACnet objects as a client lists them: instance to (name, present value).</summary>
        public Dictionary<uint, Tuple<string, uint>> Objects()
        {
            // Only lines with exactly two '|' count as objects, so BACLIST's first line is
            // skipped. uint.Parse accepts the padding around the instance and value.
            return Run("BACLIST").Select(l => l.Split('|')).Where(c => c.Length == 3)
                .ToDictionary(c => uint.Parse(c[0]), c => Tuple.Create(c[1].Trim(), uint.Parse(c[2])));
        }

        /// <summary>Polls the BACnet list until the object holds the value.</summary>
        public void WaitForValue(uint instance, uint value, int seconds = 30)
        {
            Tuple<string, uint> obj;
            // Everything printed is added to the timeout message to show what the program did.
            Until(() => Objects().TryGetValue(instance, out obj) && obj.Item2 == value, seconds, "object " + instance + " = " + value + "\n" + Output);
        }

        /// <summary>Waits until the condition holds.</summary>
        public static void Until(Func<bool> condition, int seconds = 30, string what = "condition")
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(250);
            }
        }

        /// <summary>Ends the input, as the processor stops the program, and returns all it printed.</summary>
        public string Stop()
        {
            // Closing input ends the host's read loop, which raises Stopping. Whatever was printed
            // within 10 s is returned.
            process.StandardInput.Close();
            process.WaitForExit(10000);
            return Output;
        }

        public void Dispose()
        {
            // A host still running is killed before its root is deleted with everything in it.
            if (!process.HasExited)
                process.Kill();
            Directory.Delete(Root, true);
        }
    }
}
