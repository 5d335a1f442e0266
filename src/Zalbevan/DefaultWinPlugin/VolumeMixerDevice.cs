/*
 * Wraps one audio endpoint as a mixer item. Open attaches an endpoint, copies its friendly name,
 * icon, volume and mute into the base item without raising events, then subscribes to volume
 * notifications so later changes reach the base item with raising on. Close unsubscribes and drops
 * the reference without disposing the endpoint. Volume and mute set through the base item are
 * written straight to the endpoint's volume control, so Open must come before them.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    using Zalbevan.DefaultWinPlugin.Audio;

    public class VolumeMixerDevice : VolumeMixerItem
    {
        /// <summary>
        /// Null until Open and again after Close; the volume setters and the refresh helpers
        /// dereference it without checking.
        /// </summary>
        private IAudioEndpoint _endpoint;

        public VolumeMixerDevice()
        { }

        protected void Open(IAudioEndpoint endpoint)
        {
            // This is a reference comparison, so reopening with the same instance keeps the
            // existing subscription and values. A null endpoint passes this check and then fails
            // on endpoint.Id.
            if (this.IsSameDeviceAs(endpoint))
            {
                return;
            }

            this.Id = endpoint.Id;
            // Close runs before the swap so the handler is removed from the old endpoint, not from
            // the new one.
            this.Close();
            this._endpoint = endpoint;
            this.UpdateDisplayNameAndIcon(false);
            this.UpdateVolumeAndMute(false);
            this._endpoint.EndpointVolume.VolumeNotification += this.OnVolumeNotification;
        }

        public override void Close()
        {
            if (this._endpoint != null)
            {
                // An unsubscribe failure is logged and the reference is still cleared.
                try
                {
                    this._endpoint.EndpointVolume.VolumeNotification -= this.OnVolumeNotification;
                }
                catch (Exception e)
                {
                    Tracer.Error(e, "'VolumeMixerDevice.Close' failed when unsubscribing for endpoint volume notifications");
                }

                this._endpoint = null;
            }
        }

        protected bool IsSameDeviceAs(IAudioEndpoint endpoint)
        {
            return this._endpoint != null && this._endpoint == endpoint;
        }

        protected override void SetVolumeInternal(Single volume)
        {
            this._endpoint.EndpointVolume.MasterVolumeScalar = volume;
        }

        protected override void SetMuteInternal(Boolean mute)
        {
            this._endpoint.EndpointVolume.Mute = mute;
        }

        private Boolean UpdateDisplayNameAndIcon(Boolean raise)
        {
            try
            {
                // A failure reading the icon or name is logged and returns false, leaving the base
                // item's previous name and icon in place.
                var iconData = GetIconFromPath(this._endpoint.IconPath);
                this.UpdateDisplayNameAndIcon(this._endpoint.FriendlyName, iconData, raise);
                return true;
            }
            catch (Exception e)
            {
                Tracer.Error(e, $"UpdateDisplayNameAndIcon for IAudioEndpoint {this.Id}");
                return false;
            }
        }

        private Boolean UpdateVolumeAndMute(Boolean raise)
        {
            try
            {
                this.UpdateVolumeAndMute(this._endpoint.EndpointVolume.MasterVolumeScalar, this._endpoint.EndpointVolume.Mute, raise);
                return true;
            }
            catch (Exception e)
            {
                Tracer.Error(e, $"UpdateVolumeAndMute for IAudioEndpoint {this.Id}");
                return false;
            }
        }

        private void OnVolumeNotification(Object sender, AudioVolumeNotification data)
        {
            // Uses the values carried by the notification instead of reading them back from the
            // endpoint.
            this.UpdateVolumeAndMute(data.MasterVolume, data.Muted, true);
        }
    }
}
