/*
 * Read-only event data holding the master volume scalar and mute flag reported by one volume
 * notification.
 */
using System;

namespace Zalbevan.DefaultWinPlugin.Audio
{
    public class AudioVolumeNotification : EventArgs
    {
        public float MasterVolume { get; }

        public bool Muted { get; }

        public AudioVolumeNotification(float masterVolume, bool muted)
        {
            this.MasterVolume = masterVolume;
            this.Muted = muted;
        }
    }
}
