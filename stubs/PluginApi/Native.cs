/*
 * Stand-in for the host SDK's native API: key, media and process calls print what they were asked
 * for; the application list is this machine's real processes; the system events object raises
 * SystemResumed when the host says the system came back; ResourceFile reads icon files that exist
 * and resolves no "@dll,-id" string.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public enum VirtualKeyCode
    {
        LALT,
    }

    public enum ModifierKey
    {
        None,
    }

    public interface INativeMethods
    {
        void MediaPlayPause();

        void MediaStop();

        void MediaNextTrack();

        void MediaPrevTrack();

        void SendKeyboardEvent(Boolean keyDown, VirtualKeyCode key, ModifierKey modifiers);

        void ActivateProcess(Int32 processId);
    }

    public class NativeMethods : INativeMethods
    {
        public void MediaPlayPause() => HostOutput.Print("native: media play-pause");

        public void MediaStop() => HostOutput.Print("native: media stop");

        public void MediaNextTrack() => HostOutput.Print("native: media next track");

        public void MediaPrevTrack() => HostOutput.Print("native: media previous track");

        public void SendKeyboardEvent(Boolean keyDown, VirtualKeyCode key, ModifierKey modifiers)
            => HostOutput.Print($"native: key {key} {(keyDown ? "down" : "up")} modifiers {modifiers}");

        public void ActivateProcess(Int32 processId) => HostOutput.Print($"native: activate process {processId}");
    }

    public class NativeSystemEvents
    {
        public event EventHandler<EventArgs> SystemResumed;

        /// <summary>
        /// Host side: the system came back from sleep or a locked session.
        /// </summary>
        public void RaiseSystemResumed() => this.SystemResumed?.Invoke(this, EventArgs.Empty);
    }

    public class NativeApi
    {
        private readonly INativeMethods nativeMethods = new NativeMethods();
        private readonly NativeSystemEvents systemEvents = new NativeSystemEvents();

        public INativeMethods GetNativeMethods() => this.nativeMethods;

        public NativeSystemEvents GetNativeSystemEvents() => this.systemEvents;
    }

    public class NativeApplication
    {
        public NativeApplication(Int32 processId, String displayName, Byte[] icon)
        {
            this.ProcessId = processId;
            this.DisplayName = displayName;
            this.Icon = icon;
        }

        public Int32 ProcessId { get; }

        public String DisplayName { get; }

        public Byte[] Icon { get; }
    }

    /// <summary>
    /// The running applications are this machine's processes that run a program (kernel threads
    /// have no command line), named by their process name; no process here has an icon.
    /// </summary>
    public static class WindowsApplications
    {
        public static IReadOnlyList<NativeApplication> GetRunningApplications()
            => Process.GetProcesses().Where(RunsProgram).Select(p => new NativeApplication(p.Id, p.ProcessName, null)).ToList();

        private static Boolean RunsProgram(Process process)
        {
            try
            {
                return File.ReadAllText($"/proc/{process.Id}/cmdline").Length > 0;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static NativeApplication GetNativeApplication(Int32 processId)
            => Win32ProcessSnapshot.Instance.TryGetProcess(processId, out var process) ? new NativeApplication(processId, process.Process.ProcessName, null) : null;
    }

    public class Win32Process
    {
        internal Win32Process(Process process) => this.Process = process;

        internal Process Process { get; }

        public String GetMainWindowTitle() => this.Process.MainWindowTitle;
    }

    public class Win32ProcessSnapshot
    {
        public static Win32ProcessSnapshot Instance { get; } = new Win32ProcessSnapshot();

        public Boolean TryGetProcess(Int32 processId, out Win32Process process)
        {
            try
            {
                process = new Win32Process(Process.GetProcessById(processId));
                return true;
            }
            catch (ArgumentException)
            {
                process = null;
                return false;
            }
        }
    }

    public sealed class ExtractedIcon : IDisposable
    {
        private Byte[] data;

        internal ExtractedIcon(Byte[] data) => this.data = data;

        public Byte[] ToArray() => this.data;

        public void Dispose() => this.data = null;
    }

    public static class ResourceFile
    {
        /// <summary>
        /// A path naming an icon inside a DLL ("file,-id") has no file here and gives null.
        /// </summary>
        public static ExtractedIcon ExtractIcon(String iconPath, Boolean large)
        {
            var path = Environment.ExpandEnvironmentVariables(iconPath);
            return File.Exists(path) ? new ExtractedIcon(File.ReadAllBytes(path)) : null;
        }

        /// <summary>
        /// Windows resolves "@file,-id" from the DLL's string table; there are no such DLLs here,
        /// so nothing is resolved and the caller keeps its raw value.
        /// </summary>
        public static Boolean TryExtractString(String value, out String text)
        {
            text = null;
            return false;
        }
    }
}
