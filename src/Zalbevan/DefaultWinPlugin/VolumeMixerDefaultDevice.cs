/*
 * Acts as a VolumeMixerDevice that always wraps the current default playback or recording
 * endpoint. Open loads the default silently, then subscribes to VolumeMixerDevices. Every default
 * change re-reads the default and reopens the base device on it, raising DeviceChanged.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    public class VolumeMixerDefaultDevice : VolumeMixerDevice
    {
        private VolumeMixerDevices _volumeMixerDevices;
        private readonly Boolean _isInputDevice;
        private readonly Object _updateLock = new Object();

        private EventHandler<EventArgs> _deviceChanged;

        public event EventHandler<EventArgs> DeviceChanged
        {
            add => EventHelpers.AddWithLock(ref this._deviceChanged, value);
            remove => EventHelpers.RemoveWithLock(ref this._deviceChanged, value);
        }

        public VolumeMixerDefaultDevice(Boolean isInputDevice) => this._isInputDevice = isInputDevice;

        public void Open(VolumeMixerDevices volumeMixerDevices)
        {
            this._volumeMixerDevices = volumeMixerDevices;

            this.UpdateDefaultDevice(false);

            this._volumeMixerDevices.DefaultDeviceChanged += this.OnDefaultDeviceChanged;
        }

        public new void Close()
        {
            base.Close();

            if (this._volumeMixerDevices != null)
            {
                this._volumeMixerDevices.DefaultDeviceChanged -= this.OnDefaultDeviceChanged;
                this._volumeMixerDevices = null;
            }
        }

        /// <summary>
        /// There is no direction filter here, so a change in the other direction re-reads this
        /// direction's default, which IsSameDeviceAs then turns into a no-op. Changes reported on
        /// several threads at once are applied one at a time.
        /// </summary>
        private void OnDefaultDeviceChanged(Object sender, VolumeMixerDeviceEventArgs e)
        {
            lock (this._updateLock)
            {
                this.UpdateDefaultDevice(true);
            }
        }

        /// <summary>
        /// Three outcomes: no default closes the base device, the same device does nothing, and a
        /// different device closes then reopens the base on it. notify false, used by Open,
        /// suppresses DeviceChanged.
        /// </summary>
        private void UpdateDefaultDevice(Boolean notify)
        {
            try
            {
                var newDevice = this._volumeMixerDevices?.GetDefaultDevice(this._isInputDevice);
                if (newDevice == null)
                {
                    // Remove
                    base.Close();

                    if (notify)
                    {
                        // Raised synchronously on the thread that reported the change.
                        this._deviceChanged?.Invoke(this, EventArgs.Empty);
                    }

                    return;
                }

                if (this.IsSameDeviceAs(newDevice))
                {
                    // Still the same
                    return;
                }

                // Change
                base.Close();

                base.Open(newDevice);

                if (notify)
                {
                    this._deviceChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex);
            }
        }
    }
}
