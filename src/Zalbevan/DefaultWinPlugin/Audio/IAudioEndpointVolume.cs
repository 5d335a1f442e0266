/*
 * An endpoint's master volume (scalar 0.0 to 1.0) and mute, with notifications of their changes.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;

    public interface IAudioEndpointVolume
    {
        Single MasterVolumeScalar { get; set; }

        Boolean Mute { get; set; }

        event EventHandler<AudioVolumeNotification> VolumeNotification;
    }
}
