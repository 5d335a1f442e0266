/*
 * Draws the default output device's mute state and volume on a dial and maps dial input onto that
 * device. OnStart takes the shared mixer and subscribes to the device's events. Each event only
 * schedules a delayed redraw through CreateImage, and OnStop unsubscribes and releases the mixer.
 * A tap toggles mute, encoder clicks change the volume, and a long tap opens the system sound
 * settings or the volume mixer.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Diagnostics;

    using Zalbevan.Devices.Zalbevan2Devices;

    public class VolumeMixerWheelTool : WheelTool
    {
        private VolumeMixer volumeMixer;

        private VolumeMixerDefaultDevice defaultDevice;
        /// <summary>
        /// Both icon byte arrays are read from embedded resources once per instance and reused on
        /// every redraw.
        /// </summary>
        private readonly Byte[] iconMuted = EmbeddedResources.ReadBinaryFile("muted");
        private readonly Byte[] iconNormal = EmbeddedResources.ReadBinaryFile("normal");

        private readonly BitmapColor color = new BitmapColor(BitmapColor.White, Int32.MaxValue);

        public VolumeMixerWheelTool() : base("Sound Mixer", "ZalbevanAudioMixerWheelTool")
        {

        }

        protected override void OnStart()
        {
            this.volumeMixer = VolumeMixerSingleton.GetInstance(this.Plugin);
            // With no mixer the device stays null, so drawing shows only the background and all
            // input is ignored.
            if (this.volumeMixer != null)
            {
                this.defaultDevice = this.volumeMixer.DefaultOutputDevice;
                this.defaultDevice.DeviceChanged += this.OnItemsChanged;
                this.defaultDevice.DetailsChanged += this.OnItemPropertiesChanged;
                this.defaultDevice.VolumeChanged += this.OnVolumeChanged;
            }
        }

        protected override void OnStop()
        {
            if (this.defaultDevice != null)
            {
                this.defaultDevice.DetailsChanged -= this.OnItemPropertiesChanged;
                this.defaultDevice.DeviceChanged -= this.OnItemsChanged;
                this.defaultDevice.VolumeChanged -= this.OnVolumeChanged;
                this.defaultDevice = null;
            }

            if (this.volumeMixer != null)
            {
                this.volumeMixer = VolumeMixerSingleton.ReleaseInstance();
            }
        }

        #region Methods

        /// <summary>
        /// All three events end in DrawDelayed; none of them draws the image directly.
        /// </summary>
        private void OnItemsChanged(Object sender, EventArgs e) => this.DrawDelayed();

        private void OnItemPropertiesChanged(Object sender, VolumeMixerItemEventArgs e) => this.DrawDelayed();

        private void OnVolumeChanged(Object sender, VolumeMixerItemEventArgs e) => this.DrawDelayed();

        protected override BitmapImage CreateImage()
        {
            using (var builder = this.CreateBitmapBuilder())
            {
                // Draw background
                builder.Clear(BitmapColor.Black);
                // Without a device only the black background is returned.
                if (this.defaultDevice != null)
                {
                    // Draw icon
                    var isMuted = this.defaultDevice.Mute;
                    // The text reads UNMUTE while muted, naming what a tap will do, and otherwise
                    // shows the rounded volume; it is laid out in the top 90% of the height, so an
                    // image 100 pixels tall gives a 90-pixel text box.
                    builder.DrawImage(isMuted ? this.iconMuted : this.iconNormal, x: 4, y: 0);
                    // Draw volume (or mute)
                    builder.DrawText(text: isMuted ? "UNMUTE" : this.defaultDevice.Volume.ToString(format: "0"),
                        x: 0, y: 0, w: builder.Width, h: (builder.Height * 90) / 100,
                        color: this.color, fontSize: 15);
                }
                return builder.ToImage();
            }
        }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.Tap:
                    // A tap toggles mute on the default output device and does nothing until
                    // OnStart has found one.
                    this.defaultDevice?.ToggleMute();
                    break;

                case DeviceTouchEventType.LongTap:
                    // With Fn held, a long tap opens the Windows sound settings page through its
                    // ms-settings URI; without Fn it starts sndvol.exe.
                    if (deviceTouchEvent.IsFnPressed())
                    {
                        Process.Start(fileName: "explorer.exe", arguments: "ms-settings:sound");
                        break;
                    }

                    Process.Start(fileName: "sndvol.exe");
                    break;
            }
        }

        /// <summary>
        /// Each encoder event passes its click count directly to ChangeVolume; with no device it
        /// does nothing.
        /// </summary>
        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.defaultDevice?.ChangeVolume(deviceEncoderEvent.Clicks);

        #endregion
    }
}
