/*
 * Shows the default speaker or microphone and its application sessions as an encoder page, with a
 * mute press and a volume rotation for each item. OnLoad takes the shared mixer, picks the device
 * and applications for the chosen direction and subscribes at once. The page therefore tracks
 * changes for as long as it is loaded, and OnUnload detaches the same handlers before releasing
 * the mixer. Action parameters are item ids that TryGetItem resolves to the device or one session.
 * Each mixer event maps back to refresh calls for that id.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Collections.Generic;

    public abstract class VolumeMixerBaseDynamicPageBase : PluginDynamicEncoderPage
    {
        private readonly Boolean isInput;

        private VolumeMixer volumeMixer = new VolumeMixer();

        private VolumeMixerDefaultDevice defaultDevice;

        private VolumeMixerApplications applications;

        /// <summary>
        /// The display name is built from the direction flag; for input it reads Audio Microphone
        /// Mixer.
        /// </summary>
        public VolumeMixerBaseDynamicPageBase(Boolean isInput) : base(displayName: $"Audio {(isInput ? "Microphone" : "Speaker")} Mixer")
        {
            this.isInput = isInput;
        }

        protected override Boolean OnLoad()
        {
            this.volumeMixer = VolumeMixerSingleton.GetInstance(this.Plugin);
            // A null mixer makes OnLoad fail before any handler is attached.
            if (this.volumeMixer == null)
            {
                return false;
            }

            this.defaultDevice = this.isInput ? this.volumeMixer.DefaultInputDevice : this.volumeMixer.DefaultOutputDevice;
            this.defaultDevice.VolumeChanged += this.OnVolumeChanged;
            this.defaultDevice.DeviceChanged += this.OnItemsChanged;

            this.defaultDevice.DetailsChanged += this.OnItemPropertiesChanged;
            this.applications = this.isInput ? this.volumeMixer.InputApplications : this.volumeMixer.OutputApplications;
            this.applications.VolumeChanged += this.OnVolumeChanged;
            this.applications.PropertiesChanged += this.OnItemPropertiesChanged;
            this.applications.ApplicationsChanged += this.OnItemsChanged;

            return true;
        }

        protected override Boolean OnUnload()
        {
            // Handlers are removed before the references are cleared, so the released mixer keeps
            // no delegates pointing into this page.
            if (this.volumeMixer != null)
            {
                this.defaultDevice.DeviceChanged -= this.OnItemsChanged;
                this.defaultDevice.VolumeChanged -= this.OnVolumeChanged;
                this.defaultDevice.DetailsChanged -= this.OnItemPropertiesChanged;
                this.defaultDevice = null;

                this.applications.ApplicationsChanged -= this.OnItemsChanged;
                this.applications.PropertiesChanged -= this.OnItemPropertiesChanged;
                this.applications.VolumeChanged -= this.OnVolumeChanged;
                this.applications = null;

                this.volumeMixer = VolumeMixerSingleton.ReleaseInstance();
            }

            return true;
        }

        #region Methods        

        private void OnItemsChanged(Object sender, EventArgs e)
        {
            // Refreshing action list
            this.OnActionsChanged();
        }

        /// <summary>
        /// Property changes redraw both the press and rotate images but leave the value text as it
        /// is.
        /// </summary>
        private void OnItemPropertiesChanged(Object sender, VolumeMixerItemEventArgs e)
        {
            // Changing volume image
            this.OnCommandImageChanged(e.Id);
            this.OnAdjustmentImageChanged(e.Id);
        }

        /// <summary>
        /// Volume changes refresh the press image and the rotate value; the rotate image is left as
        /// it is.
        /// </summary>
        private void OnVolumeChanged(Object sender, VolumeMixerItemEventArgs e)
        {
            // Changing volume value
            this.OnCommandImageChanged(e.Id);
            this.OnAdjustmentValueChanged(e.Id);
        }

        #endregion

        #region Page

        /// <summary>
        /// Builds one list per control type: the device first, then one System Sounds session, then
        /// all other applications in GetAll order.
        /// </summary>
        protected override IEnumerable<String> GetActions(DeviceControlActionType controlActionType)
        {
            var names = new List<String>();

            this.AddAction(this.defaultDevice.Id, controlActionType, names);

            var applications = this.applications.GetAll();
            foreach (var application in applications)
            {
                if (application.IsSystemSounds)
                {
                    this.AddAction(application.Id, controlActionType, names);
                    // The break keeps only the first System Sounds session, whereas the folder
                    // lists every one.
                    break;
                }
            }

            foreach (var application in applications)
            {
                if (!application.IsSystemSounds)
                {
                    this.AddAction(application.Id, controlActionType, names);
                }
            }

            return names;
        }

        protected override void RunCommand(String actionParameter)
        {
            var item = this.GetItem(actionParameter);
            if (item == null) return;

            item.ToggleMute();
            if (this.IsDeviceVolume(actionParameter))
            {
                // Hack to update mute image 
                this.volumeMixer.Refresh();
            }
        }

        protected override void ApplyAdjustment(String actionParameter, Int32 diff) => this.GetItem(actionParameter)?.ChangeVolume(diff);

        #endregion

        #region Info

        /// <summary>
        /// Labels put Mute or Volume before the item's display name and are null for unknown ids.
        /// </summary>
        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
            => this.TryGetDisplayName(actionParameter, out var displayName) ? "Mute " + displayName : null;

        protected override String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
            => this.TryGetDisplayName(actionParameter, out var displayName) ? "Volume " + displayName : null;

        private Boolean TryGetDisplayName(String actionParameter, out String displayName)
        {
            if (this.TryGetItem(actionParameter, out var item))
            {
                displayName = item.DisplayName;
                return true;
            }

            displayName = null;
            return false;
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => this.GetActionImage(actionParameter, imageSize);

        protected override BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize) => this.GetActionImage(actionParameter, imageSize);

        private BitmapImage GetActionImage(String actionParameter, PluginImageSize imageSize)
            => this.TryGetItem(actionParameter, out var item) && item.Icon != null ? BitmapImage.FromArray(item.Icon) : null;

        /// <summary>
        /// Only the string carries the value: the numeric value is always 0, and a muted item shows
        /// Muted instead of its rounded volume.
        /// </summary>
        protected override Boolean TryGetAdjustmentValue(String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            adjustmentValue = 0;
            if (this.TryGetItem(actionParameter, out var item))
            {
                adjustmentValueString = item.Mute ? "Muted" : item.Volume.ToString("0");
                return true;
            }

            adjustmentValueString = null;
            return false;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Case-insensitive match against the current default device id.
        /// </summary>
        private Boolean IsDeviceVolume(String actionParameter) => actionParameter.EqualsNoCase(this.defaultDevice.Id);

        /// <summary>
        /// The device id is checked before the application lookup, so the device wins if the ids
        /// ever collide.
        /// </summary>
        private Boolean TryGetItem(String actionParameter, out VolumeMixerItem item)
        {
            if (this.IsDeviceVolume(actionParameter))
            {
                item = this.defaultDevice;
                return true;
            }

            if (this.applications.TryGetOne(actionParameter, out var app))
            {
                item = app;
                return true;
            }

            item = null;

            return false;
        }

        private VolumeMixerItem GetItem(String actionParameter) => this.TryGetItem(actionParameter, out var item) ? item : null;

        /// <summary>
        /// Rotate controls get an adjustment string; every other control type, presses included,
        /// gets a command string.
        /// </summary>
        private void AddAction(String actionParameter, DeviceControlActionType controlActionType, List<String> names)
        {
            names.Add(controlActionType switch
            {
                DeviceControlActionType.Rotate => this.CreateAdjustmentString(actionParameter),
                _ => this.CreateCommandString(actionParameter)
            });
        }

        #endregion
    }
}
