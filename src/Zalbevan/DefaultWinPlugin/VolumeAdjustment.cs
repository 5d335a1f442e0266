/*
 * Drives a volume dial bound to the default output device of a shared volume mixer. Turning the
 * dial steps system volume up or down, pressing it toggles mute, and the displayed value is
 * rebuilt whenever the device raises VolumeChanged. OnLoad acquires the shared mixer and
 * subscribes to that event; OnUnload unsubscribes before releasing the mixer, so the two must stay
 * paired.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    public class VolumeAdjustment : PluginDynamicAdjustment
    {
        /// <summary>
        /// Set by OnLoad and released in OnUnload; GetAdjustmentValueData reads it without a null
        /// check, so it requires a successful OnLoad.
        /// </summary>
        private VolumeMixer _volumeMixer = null;
        private Byte[] _iconOn;
        private Byte[] _iconOff;

        public VolumeAdjustment()
        {
            this.Name = "Volume";
            this.AdjustmentMinValue = 0;
            this.AdjustmentMaxValue = 100;
            this.ResetDisplayName = "Mute";
        }

        protected override Boolean OnLoad()
        {
            this._volumeMixer = VolumeMixerSingleton.GetInstance(this.Plugin);
            // If no mixer is available, OnLoad returns false before subscribing or loading icons.
            if (this._volumeMixer == null)
            {
                return false;
            }

            this._volumeMixer.DefaultOutputDevice.VolumeChanged += this.OnDeviceVolumeChanged;

            this._iconOn = this.Plugin.PluginPackage.GetActionIconBytes("themes/default/SimpleTextButton.png");
            this._iconOff = this.Plugin.PluginPackage.GetActionIconBytes("general/mute_off.bmp");

            return true;
        }

        protected override Boolean OnUnload()
        {
            if (this._volumeMixer != null)
            {
                this._volumeMixer.DefaultOutputDevice.VolumeChanged -= this.OnDeviceVolumeChanged;

                this._volumeMixer = VolumeMixerSingleton.ReleaseInstance();
            }

            return true;
        }

        protected override void RunCommand(String actionParameter)
        {
            VolumeMixer.SystemVolumeToggleMute();
        }

        protected override void ApplyAdjustment(String actionParameter, Int32 clicks)
        {
            // Only the sign of clicks matters: +3 and +1 both make one step up, and 0 or any
            // negative value makes one step down.
            if (clicks > 0)
            {
                VolumeMixer.SystemVolumeUp();
            }
            else
            {
                VolumeMixer.SystemVolumeDown();
            }
        }

        protected override PluginAdjustmentValue GetAdjustmentValueData(String actionParameter)
        {
            // Muted shows -1 instead of a level; otherwise Volume is truncated, so 42.7 becomes 42
            // while the label formats it as "42.7".
            var volume = this._volumeMixer.DefaultOutputDevice.Mute ? -1 : (Int32)this._volumeMixer.DefaultOutputDevice.Volume;
            var displayName = this._volumeMixer.DefaultOutputDevice.Mute ? "Muted" : this._volumeMixer.DefaultOutputDevice.Volume.ToString("#,##0.0#");

            // The value is reported on a 0 to 100 scale.
            return new PluginAdjustmentValue(displayName, "Volume", volume, 0.0, 100.0, 50.0);
        }

        private void OnDeviceVolumeChanged(Object sender, VolumeMixerItemEventArgs args)
        {
            // Passes null as the parameter because the value is built from the device alone.
            this.AdjustmentValueChanged(this.GetAdjustmentValueData(null));
        }
    }
}
