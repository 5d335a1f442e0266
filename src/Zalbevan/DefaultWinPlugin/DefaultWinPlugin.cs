/*
 * Acts as the plugin entry point, routing button presses and dial turns by name to the volume,
 * media, lock, menu-bar and brightness helpers. Load gives a default super group to any action
 * without one, then fills in icons and colors from embedded resources. RunCommand and
 * ApplyAdjustment switch on the action name and trace any name they don't match. The menu-bar tap
 * holds a private lock so that overlapping presses can't interleave Alt key events, and the image
 * and adjustment-value lookups always report nothing.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Threading;

    using Zalnenor;

    public partial class DefaultWinPlugin : SystemPlugin
    {
        public const String ResourcesRootNamespace = "Zalbevan.DefaultWinPlugin.Resources.";

        /// <summary>
        /// Guards ActivateMenuBar so only one Alt press-and-release sequence runs at a time.
        /// </summary>
        private readonly Object _combinationLock = new Object();
        /// <summary>
        /// A single SystemActions instance serves every lock command for the plugin's lifetime.
        /// </summary>
        private readonly SystemActions _systemActions = new SystemActions();

        public DefaultWinPlugin()
        {
        }

        public override void Load()
        {
            base.Load();

            // Actions that have no super group are moved under the desktop super group; actions
            // that already have one keep it.
            var actions = base.GetActions();
            foreach (var action in actions)
            {
                if (action.SuperGroupName.IsNullOrEmpty())
                {
                    action.SuperGroupName = GenericActions.DesktopSuperGroupName;
                }
            }

            this.Info.Icon16x16 = EmbeddedResources.ReadImage(DefaultWinPlugin.ResourcesRootNamespace + "icon16.png");
            this.Info.BackgroundColor = 344311;
            this.Info.ForegroundColor = UInt32.MaxValue;
            this.Info.Icon256x256 = EmbeddedResources.ReadImage(DefaultWinPlugin.ResourcesRootNamespace + "icon256.png");
            this.Info.Icon32x32 = EmbeddedResources.ReadImage(DefaultWinPlugin.ResourcesRootNamespace + "icon32.png");
            this.Info.TextColor = UInt32.MaxValue;
            this.Info.Icon48x48 = EmbeddedResources.ReadImage(DefaultWinPlugin.ResourcesRootNamespace + "icon48.png");
        }

        public override void Unload() => base.Unload();

        public override void RunCommand(String commandName, String parameter) // Called when a button action is executed
        {
            switch (commandName)
            {
                // The command name itself, not the parameter, is passed on to
                // SystemActions.RunCommand.
                case "system_lock":         // dyn cmd
                    this._systemActions.RunCommand(commandName);
                    return;

                case "volume_decrease":     // dyn cmd
                    VolumeMixer.SystemVolumeDown();
                    return;

                case "volume_increase":     // dyn cmd
                    VolumeMixer.SystemVolumeUp();
                    return;

                case "media_toggle":        // dyn cmd
                    this.NativeMethods.MediaPlayPause();
                    return;

                case "media_stop":          // dyn cmd
                    this.NativeMethods.MediaStop();
                    return;

                case "media_next":          // dyn cmd
                    this.NativeMethods.MediaNextTrack();
                    return;

                case "media_prev":          // dyn cmd
                    this.NativeMethods.MediaPrevTrack();
                    return;

                case "menubar":             // dyn cmd
                    ActivateMenuBar();
                    return;

                // Always sets a fixed level of 75, whatever parameter is given.
                case "monitor_set_brightness":
                    MonitorBrightness.SetBrightness(75);
                    return;
            }

            // No case reads the parameter argument; unmatched names only produce a trace.
            Tracer.Trace($"DefaultWinPlugin::RunCommand (\"{commandName}\") - unknown command.");
        }

        public override void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff) // Called when dial is rotated
        {
            switch (adjustmentName)
            {
                case "monitor_change_brightness":
                    {
                        // diff is passed through unchanged as a percentage delta, and
                        // ChangeBrightness clamps the result, so a diff of -3 from a level of 2
                        // gives 0.
                        MonitorBrightness.ChangeBrightness(diff);

                        return;
                    }
            }

            Tracer.Trace($"DefaultWinPlugin::ApplyAdjustment (\"{adjustmentName}\") - unknown command.");
        }

        protected override Boolean TryGetActionLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            imageFileName = null;
            imageLibraryName = null;

            // Returning false with both outputs null means no action gets a library image.
            return false;
        }

        protected override Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue)
        {
            adjustmentValue = null;

            // Returning false with a null value means no action reports an adjustment value from
            // here.
            return false;
        }

        private void ActivateMenuBar()
        {
            var lockTaken = false;

            // Waits at most 1 ms for the lock, so a press that arrives while another sequence is
            // running is dropped rather than queued.
            System.Threading.Monitor.TryEnter(this._combinationLock, 1, ref lockTaken);

            if (!lockTaken)
            {
                return;
            }

            try
            {
                // Left Alt is pressed on its own, held for 100 ms and released, with no other key
                // in between.
                this.NativeMethods.SendKeyboardEvent(true, VirtualKeyCode.LALT, ModifierKey.None);

                Helpers.Sleep(100);

                this.NativeMethods.SendKeyboardEvent(false, VirtualKeyCode.LALT, ModifierKey.None);
            }
            finally
            {
                // Runs in finally so the lock is released even if sending a key event throws.
                System.Threading.Monitor.Exit(this._combinationLock);
            }
        }
    }
}
