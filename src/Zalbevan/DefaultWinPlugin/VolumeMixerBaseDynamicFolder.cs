/*
 * Presents the default speaker or microphone and its per-application sessions as a folder of mute
 * buttons and volume encoders. The constructor flag fixes the direction once. Load takes the
 * shared mixer and picks the matching default device and application collection. Activate and
 * Deactivate attach and detach event handlers on those objects, so Load must run first, and Unload
 * clears the references they depend on. Every action parameter is an item id, which TryGetItem
 * resolves to the default device or to one application session. Mixer change events become refresh
 * requests for action lists, images and values keyed by that id.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Shared by the input and output folders; the isInput flag given by the subclass decides every
    /// direction-dependent choice below.
    /// </summary>
    public abstract class VolumeMixerBaseDynamicFolder : PluginDynamicFolder
    {
        /// <summary>
        /// Shared fallback adjustment image for items that have no icon bytes of their own.
        /// </summary>
        private static readonly LibraryImage ListIcon = new LibraryImage("PluginActionImage_Volume_PluginDynamicFolderNavigation");

        private readonly Boolean isInput;

        /// <summary>
        /// Set from the singleton in Load and handed back in Unload; null before Load and after a
        /// failed Load.
        /// </summary>
        private VolumeMixer volumeMixer;

        private VolumeMixerDefaultDevice defaultDevice;

        private VolumeMixerApplications applications;

        public VolumeMixerBaseDynamicFolder(Boolean isInput)
        {
            this.isInput = isInput;

            // Both texts are fixed at construction, so the folder name does not follow the current
            // device.
            this.DisplayName = this.isInput ? "Microphones" : "Volume";
            this.Description = this.isInput ? "Microphone and microphone applications volume" : "Master and application volume";
        }

        public override Boolean Load()
        {
            this.volumeMixer = VolumeMixerSingleton.GetInstance(this.Plugin);
            // A null mixer makes Load fail and leaves the device and application fields null, so
            // Activate and Deactivate then skip all subscriptions.
            if (this.volumeMixer == null)
            {
                return false;
            }

            this.defaultDevice = this.isInput ? this.volumeMixer.DefaultInputDevice : this.volumeMixer.DefaultOutputDevice;
            this.applications = this.isInput ? this.volumeMixer.InputApplications : this.volumeMixer.OutputApplications;

            return true;
        }

        public override Boolean Unload()
        {
            if (this.volumeMixer != null)
            {
                // Fields are cleared before the mixer is released so later lookups cannot reach
                // objects of the released mixer.
                this.defaultDevice = null;
                this.applications = null;
                this.volumeMixer = VolumeMixerSingleton.ReleaseInstance();
            }

            return true;
        }

        /// <summary>
        /// Handlers are attached here rather than in Load, so the folder reacts to mixer events
        /// only while open; each += needs its matching -= in Deactivate, or a second Activate would
        /// make handlers run twice.
        /// </summary>
        public override Boolean Activate()
        {
            if (this.defaultDevice != null)
            {
                this.defaultDevice.DetailsChanged += this.OnItemPropertiesChanged;
                this.defaultDevice.DeviceChanged += this.OnItemsChanged;
            }

            if (this.applications != null)
            {
                this.applications.PropertiesChanged += this.OnItemPropertiesChanged;
                this.applications.ApplicationsChanged += this.OnItemsChanged;

                this.applications.VolumeChanged += this.OnVolumeChanged;
            }

            if (this.defaultDevice != null)
            {
                this.defaultDevice.VolumeChanged += this.OnVolumeChanged;
            }

            return true;
        }

        public override Boolean Deactivate()
        {
            if (this.defaultDevice != null)
            {
                this.defaultDevice.DetailsChanged -= this.OnItemPropertiesChanged;
                this.defaultDevice.DeviceChanged -= this.OnItemsChanged;
            }

            if (this.applications != null)
            {
                this.applications.ApplicationsChanged -= this.OnItemsChanged;
                this.applications.PropertiesChanged -= this.OnItemPropertiesChanged;

                this.applications.VolumeChanged -= this.OnVolumeChanged;
            }

            if (this.defaultDevice != null)
            {
                this.defaultDevice.VolumeChanged -= this.OnVolumeChanged;
            }

            return true;
        }

        #region Methods

        /// <summary>
        /// Runs when the default device is switched or applications come and go, so the button and
        /// encoder layouts are rebuilt from GetIds.
        /// </summary>
        private void OnItemsChanged(Object sender, EventArgs e)
        {
            this.ButtonActionNamesChanged();
            this.EncoderActionNamesChanged();
            this.GetEncoderPressActionNames();
        }

        /// <summary>
        /// Icon or detail changes reuse the volume path, so they refresh the same image and value
        /// views.
        /// </summary>
        private void OnItemPropertiesChanged(Object sender, VolumeMixerItemEventArgs e)
        {
            // Changing volume image
            this.OnVolumeChanged(sender, e);
        }

        /// <summary>
        /// The event id equals the action parameter produced by GetIds, so only the controls for
        /// that device or application are redrawn.
        /// </summary>
        private void OnVolumeChanged(Object sender, VolumeMixerItemEventArgs e)
        {
            this.CommandImageChanged(e.Id);
            this.AdjustmentImageChanged(e.Id);
            this.AdjustmentValueChanged(e.Id);
        }

        #endregion

        #region Folder

        public override BitmapImage GetButtonImage(PluginImageSize imageSize)
            => this.Plugin.PluginPackage.GetActionIcon(this.isInput ? "PluginActionImage_Microphone" : "PluginActionImage_Volume");

        public override PluginDynamicFolderNavigation GetNavigationArea(DeviceType _) => PluginDynamicFolderNavigation.ButtonArea;

        /// <summary>
        /// On the three device types matched by IsCtOrLiveDevice the encoder list is reused for the
        /// button grid. With more than six ids a null placeholder goes to index 1; otherwise the
        /// list is padded with nulls to twelve slots and reordered by the Swap calls. Other devices
        /// get the encoder list unchanged.
        /// </summary>
        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            if (this.IsCtOrLiveDevice(deviceType))
            {
                var encoderNames = this.GetEncoderPressActionNames(deviceType).ToList();
                if (encoderNames.Count > 6)
                {
                    encoderNames.Insert(1, null);      // Navigation
                }
                else
                {
                    // GetIds already pads these devices to at least six entries, so this branch
                    // sees exactly six; for example, a device with two applications arrives as 3
                    // ids and 3 nulls and leaves as 3 ids and 9 nulls before swapping.
                    while (encoderNames.Count < 12)
                    {
                        encoderNames.Add(null);
                    }

                    encoderNames.Swap(5, 8);
                    encoderNames.Swap(3, 5);
                    encoderNames.Swap(1, 3);
                    encoderNames.Swap(2, 6);
                    encoderNames.Swap(4, 0);
                }

                return encoderNames;
            }

            return this.GetEncoderPressActionNames(deviceType);
        }

        /// <summary>
        /// Press and rotate names come from the same id order, so the press and rotate entries at
        /// one index address the same item.
        /// </summary>
        public override IEnumerable<String> GetEncoderPressActionNames(DeviceType deviceType)
            => this.GetIds(deviceType).Select(v => this.CreateCommandName(v));

        public override IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType)
            => this.GetIds(deviceType).Select(v => this.CreateAdjustmentName(v));

        public override IEnumerable<String> GetWheelToolNames() => new[] { "ZalbevanAudioMixerWheelTool" };

        /// <summary>
        /// The order is always the default device first, then every System Sounds session, then the
        /// remaining applications.
        /// </summary>
        private IEnumerable<String> GetIds(DeviceType deviceType)
        {
            var folderNames = new List<String> { this.defaultDevice.Id };
            var applications = this.applications.GetAll();

            // Process System Sounds first
            foreach (var application in applications)
            {
                if (application.IsSystemSounds)
                {
                    folderNames.Add(application.Id);
                }
            }

            // The second pass adds all other applications and keeps their relative order from
            // GetAll.
            foreach (var application in applications)
            {
                if (!application.IsSystemSounds)
                {
                    folderNames.Add(application.Id);
                }
            }

            // Null entries are empty slots. Padding fills six positions, and the swaps run only
            // when the list fits in six; for example, a device and one application give 2 ids and
            // 4 nulls before reordering.
            if (this.IsCtOrLiveDevice(deviceType))
            {
                while (folderNames.Count < 6)
                {
                    folderNames.Add(null);
                }

                if (folderNames.Count <= 6)
                {
                    folderNames.Swap(5, 4);
                    folderNames.Swap(3, 4);
                    folderNames.Swap(2, 4);
                }
            }

            return folderNames;
        }

        /// <summary>
        /// True only for the three device types tested here; it turns on both the padding in GetIds
        /// and the grid layout in GetButtonPressActionNames.
        /// </summary>
        private Boolean IsCtOrLiveDevice(DeviceType deviceType) => deviceType.IsZalbevan20()
                                                                || deviceType.IsZalbevan30()
                                                                || deviceType.IsZalbevan40();

        #endregion

        #region Info

        /// <summary>
        /// The label names what a press will do: a muted item reads Set unmute and an unmuted one
        /// reads Set mute. Unknown ids give null.
        /// </summary>
        public override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            if (!this.TryGetItem(actionParameter, out var item))
            {
                return null;
            }

            return item.Mute ? "Set unmute" : "Set mute";
        }

        /// <summary>
        /// Returns null both for unknown ids and for items without icon bytes.
        /// </summary>
        public override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            if (this.TryGetItem(actionParameter, out var item) && item.Icon != null)
            {
                return BitmapImage.FromArray(item.Icon);
            }

            return null;
        }

        public override String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            if (!this.TryGetItem(actionParameter, out var item))
            {
                return null;
            }

            return item.DisplayName;
        }

        /// <summary>
        /// Returns the shared list icon when the id is unknown or the item has no icon bytes; an
        /// item with its own icon gets null here.
        /// </summary>
        public override LibraryImage GetAdjustmentLibraryImage(String actionParameter)
            => this.GetItem(actionParameter)?.Icon == null ? ListIcon : null;

        public override BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize)
            => this.TryGetItem(actionParameter, out var item) && item.Icon != null ? BitmapImage.FromArray(item.Icon) : null;

        /// <summary>
        /// A muted item shows Muted whatever its stored volume; otherwise the volume is rounded to
        /// a whole number, so 42.6 shows as 43.
        /// </summary>
        public override String GetAdjustmentValue(String actionParameter)
        {
            if (!this.TryGetItem(actionParameter, out var item))
            {
                return null;
            }

            return item.Mute ? "Muted" : item.Volume.ToString("0");
        }

        #endregion

        #region Actions

        /// <summary>
        /// Unknown ids are ignored; only the default device triggers the mixer refresh after
        /// toggling, and application mutes skip it.
        /// </summary>
        public override void RunCommand(String actionParameter)
        {
            var item = this.GetItem(actionParameter);
            if (item == null) return;

            item.ToggleMute();
            if (this.IsDeviceVolume(actionParameter)) {
                // Hack to update mute image 
                this.volumeMixer.Refresh();
            }
        }

        /// <summary>
        /// The diff goes straight to ChangeVolume; for an unknown id the null-conditional call does
        /// nothing.
        /// </summary>
        public override void ApplyAdjustment(String actionParameter, Int32 diff) => this.GetItem(actionParameter)?.ChangeVolume(diff);

        #endregion

        #region Internal methods

        /// <summary>
        /// The comparison ignores case, so the stored parameter matches the device id in any letter
        /// casing.
        /// </summary>
        private Boolean IsDeviceVolume(String actionParameter) => actionParameter.EqualsNoCase(this.defaultDevice.Id);

        /// <summary>
        /// The default device is checked before the application collection, so it wins if an
        /// application ever shares its id.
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

        #endregion
    }
}
