/*
 * The volume mixer: the default devices and their applications for both directions, over one
 * VolumeMixerDevices. A new mixer opens nothing; Open builds and opens its parts and returns false
 * (logged) when that fails, and Close undoes it. Attach hooks the host's system events so the
 * mixer refreshes when the system comes back. The static system volume commands act on the
 * default output device of the shared mixer.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    public class VolumeMixer
    {
        private VolumeMixerDevices _devices;
        private NativeSystemEvents _systemEvents;

        public VolumeMixerDefaultDevice DefaultOutputDevice { get; private set; }

        public VolumeMixerDefaultDevice DefaultInputDevice { get; private set; }

        public VolumeMixerApplications OutputApplications { get; private set; }

        public VolumeMixerApplications InputApplications { get; private set; }

        public Boolean Open()
        {
            try
            {
                this._devices = new VolumeMixerDevices();
                this._devices.Open();

                // The applications subscribe first, so on a default change they have let go of
                // the old device's sessions when the default devices report DeviceChanged.
                this.OutputApplications = new VolumeMixerApplications(false);
                this.OutputApplications.Open(this._devices);
                this.InputApplications = new VolumeMixerApplications(true);
                this.InputApplications.Open(this._devices);

                this.DefaultOutputDevice = new VolumeMixerDefaultDevice(false);
                this.DefaultOutputDevice.Open(this._devices);
                this.DefaultInputDevice = new VolumeMixerDefaultDevice(true);
                this.DefaultInputDevice.Open(this._devices);

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "VolumeMixer.Open() failed.");
                this.Close();
                return false;
            }
        }

        /// <summary>
        /// The applications and default devices let go of their endpoints before the devices
        /// dispose them.
        /// </summary>
        public void Close()
        {
            this.Detach();

            this.OutputApplications?.Dispose();
            this.InputApplications?.Dispose();
            this.DefaultOutputDevice?.Close();
            this.DefaultInputDevice?.Close();
            this._devices?.Dispose();
            this._devices = null;
        }

        public void Refresh()
        {
            this._devices?.Refresh();
            this.OutputApplications?.Refresh();
            this.InputApplications?.Refresh();
        }

        /// <summary>
        /// Hooks one system events object at a time; attaching the same one again keeps a single
        /// subscription, and null (a caller without a plugin) keeps the one there is.
        /// </summary>
        public void Attach(NativeSystemEvents systemEvents)
        {
            if (systemEvents == null || systemEvents == this._systemEvents)
            {
                return;
            }

            this.Detach();
            this._systemEvents = systemEvents;
            this._systemEvents.SystemResumed += this.OnSystemResumed;
        }

        private void Detach()
        {
            if (this._systemEvents != null)
            {
                this._systemEvents.SystemResumed -= this.OnSystemResumed;
                this._systemEvents = null;
            }
        }

        private void OnSystemResumed(Object sender, EventArgs e) => this.Refresh();

        public static void SystemVolumeUp() => WithDefaultOutputDevice(device => device.ChangeVolume(1));

        public static void SystemVolumeDown() => WithDefaultOutputDevice(device => device.ChangeVolume(-1));

        public static void SystemVolumeToggleMute() => WithDefaultOutputDevice(device => device.ToggleMute());

        private static void WithDefaultOutputDevice(Func<VolumeMixerDefaultDevice, Boolean> action)
        {
            var volumeMixer = VolumeMixerSingleton.GetInstance(null);
            if (volumeMixer == null)
            {
                return;
            }

            try
            {
                action(volumeMixer.DefaultOutputDevice);
            }
            finally
            {
                VolumeMixerSingleton.ReleaseInstance();
            }
        }
    }
}
