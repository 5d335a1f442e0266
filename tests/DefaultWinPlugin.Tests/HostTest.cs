/*
 * Base of the tests: loads the plugin through the example's host on a fresh copy of the sample
 * machine (stubs/Windows/machine.json), captures what the host and the stand-ins print, and
 * unloads the plugin after each test. Tests share static state, so they run one at a time.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DefaultWinPlugin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Example;
    using WindowsStandIn;
    using Zalbevan;

    public abstract class HostTest : IDisposable
    {
        protected const String Speakers = "{0.0.0.00000000}.{speakers}";
        protected const String Headphones = "{0.0.0.00000000}.{headphones}";
        protected const String Microphone = "{0.0.1.00000000}.{microphone}";
        protected const String SystemSounds = Speakers + "|#system";
        protected const String Player = Speakers + "|player.exe|4100";
        protected const String Browser = Speakers + "|browser.exe|4200";

        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly String recordFile = Path.GetTempFileName();

        protected HostTest()
        {
            Machine.Load(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "machine.json")));
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "Windows", "bin")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }

            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "Windows", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("STANDIN_RECORD", this.recordFile);
            setenv("STANDIN_RECORD", this.recordFile, 1);
            Console.SetOut(TextWriter.Synchronized(this.output));
            this.Host = new ExampleHost();
        }

        protected ExampleHost Host { get; }

        /// <summary>
        /// The native stand-in reads the process environment, which .NET's own copy does not reach.
        /// </summary>
        [DllImport("libc")]
        private static extern Int32 setenv(String name, String value, Int32 overwrite);

        protected NativeSystemEvents SystemEvents => this.Host.Plugin.NativeApi.GetNativeSystemEvents();

        /// <summary>
        /// Runs the command lines, lets queued work settle, and returns all printed since the last
        /// call.
        /// </summary>
        protected String Run(params String[] lines)
        {
            foreach (var line in lines)
            {
                this.Host.Execute(line);
            }

            ExampleHost.Settle();
            var text = this.output.ToString();
            this.output.GetStringBuilder().Clear();
            return text;
        }

        /// <summary>
        /// The lines the native and program stand-ins recorded, waiting for programs started in
        /// the background.
        /// </summary>
        protected String[] Recorded(Int32 expectedLines)
        {
            for (var i = 0; i < 100 && File.ReadAllLines(this.recordFile).Length < expectedLines; i++)
            {
                Thread.Sleep(50);
            }

            return File.ReadAllLines(this.recordFile);
        }

        /// <summary>
        /// The folder's button layout from a "list" output: ids, and null for an empty slot.
        /// </summary>
        protected static String[] Buttons(String listing) => listing.Split(Environment.NewLine)
            .Where(l => l.StartsWith("  button "))
            .Select(l => l == "  button -" ? null : l.Substring(9, l.IndexOf(": ") - 9))
            .ToArray();

        public void Dispose()
        {
            this.Host.Unload();
            ExampleHost.Settle();
            Console.SetOut(this.console);
            File.Delete(this.recordFile);
        }
    }
}
