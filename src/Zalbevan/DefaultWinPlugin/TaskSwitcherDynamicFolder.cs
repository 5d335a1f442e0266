/*
 * Shows running application windows as folder buttons keyed by process ID; pressing one activates
 * that process and closes the folder. Each call to GetButtonPressActionNames takes a fresh
 * snapshot and replaces the cache that the name and image lookups read, so those lookups reflect
 * the last listing. Load must get the native methods before RunCommand can activate anything.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TaskSwitcherDynamicFolder : PluginDynamicFolder
    {
        /// <summary>
        /// Stays null until the first listing and is replaced wholesale by each later one.
        /// </summary>
        private Dictionary<Int32, NativeApplication> _cachedApplications = null;
        private INativeMethods _nativeApi;

        public TaskSwitcherDynamicFolder()
            : base()
        {
            this.DisplayName = "Task Switcher";
            this.Description = "Display a list of open Windows windows.";
        }

        public override Boolean Load()
        {
            this._nativeApi = this.Plugin.NativeApi.GetNativeMethods();

            return this._nativeApi != null;
        }

        public override Boolean Unload()
        {
            this._nativeApi = null;

            return true;
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var applications = WindowsApplications.GetRunningApplications();
            // ToDictionary throws if two applications in the snapshot share a process ID.
            this._cachedApplications = applications.ToDictionary(app => app.ProcessId, app => app);

            return applications.Select(this.CreateTaskItem);
        }

        /// <summary>
        /// The command parameter is the process ID in decimal, such as "1234".
        /// </summary>
        private String CreateTaskItem(NativeApplication app) => base.CreateCommandName(app.ProcessId.ToString());

        public override void RunCommand(String actionParameter)
        {
            // A parameter that isn't a number is ignored.
            if (!this.TryGetProcessId(actionParameter, out var pid))
            {
                return;
            }

            // Activation uses the parsed ID directly, even if that process was missing from the
            // last snapshot.
            this._nativeApi.ActivateProcess(pid);

            base.Close();
        }

        public override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            if (!this.TryGetNativeApplication(actionParameter, out var application))
            {
                // "???" is shown when the parameter can't be parsed or isn't in the last snapshot.
                return "???";
            }

            return application.DisplayName;
        }

        public override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            if (!this.TryGetNativeApplication(actionParameter, out var application))
            {
                return null;
            }

            var iconBytes = application.Icon;
            if (iconBytes == null)
            {
                return null;
            }

            return iconBytes.ToImage();
        }

        private Boolean TryGetNativeApplication(String actionParameter, out NativeApplication application)
        {
            // Fails before the first listing because the cache is still null.
            if (!this.TryGetProcessId(actionParameter, out var pid) || this._cachedApplications == null)
            {
                application = null;

                return false;
            }

            return this._cachedApplications.TryGetValue(pid, out application);
        }

        private Boolean TryGetProcessId(String actionParameter, out Int32 pid) => Int32.TryParse(actionParameter, out pid);
    }
}
