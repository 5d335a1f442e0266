/*
 * Adapts an NAudio MMDevice's endpoint volume to IAudioEndpointVolume. The scalar volume and mute
 * flag are read and written straight through. NAudio volume notifications are forwarded as
 * AudioVolumeNotification events. The NAudio callback stays attached only while at least one
 * handler is subscribed, and eventLock guards the handler delegate.
 */
using System;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;

internal class AudioEndpointVolume : IAudioEndpointVolume
{
    private readonly MMDevice nAudioMmDevice;
    private readonly object eventLock = new object();
    private EventHandler<AudioVolumeNotification> onVolumeNotification;

    public AudioEndpointVolume(MMDevice nAudioMmDevice)
    {
        this.nAudioMmDevice = nAudioMmDevice;
    }

    /// <summary>
    /// NAudio's scalar master level, in the range 0.0 to 1.0.
    /// </summary>
    public float MasterVolumeScalar
    {
        get => this.nAudioMmDevice.AudioEndpointVolume.MasterVolumeLevelScalar;
        set { this.nAudioMmDevice.AudioEndpointVolume.MasterVolumeLevelScalar = value; }
    }
    public bool Mute
    {
        get => this.nAudioMmDevice.AudioEndpointVolume.Mute;
        set { this.nAudioMmDevice.AudioEndpointVolume.Mute = value; }
    }
    public event EventHandler<AudioVolumeNotification> VolumeNotification
    {
        add
        {
            lock (this.eventLock)
            {
                // NAudio is hooked only for the first subscriber, so repeated subscriptions never
                // register the callback twice.
                if (this.onVolumeNotification == null)
                {
                    this.nAudioMmDevice.AudioEndpointVolume.OnVolumeNotification += this.OnNAudioVolumeNotification;
                }

                this.onVolumeNotification += value;
            }
        }
        remove
        {
            lock (this.eventLock)
            {
                this.onVolumeNotification -= value;

                // Removing the last handler leaves the delegate null, which detaches the NAudio
                // callback.
                if (this.onVolumeNotification == null)
                {
                    this.nAudioMmDevice.AudioEndpointVolume.OnVolumeNotification -= this.OnNAudioVolumeNotification;
                }
            }
        }
    }

    private void OnNAudioVolumeNotification(AudioVolumeNotificationData data)
    {
        EventHandler<AudioVolumeNotification> onVolumeNotification;
        // The delegate is copied under the lock and invoked outside it, so handlers run without
        // holding eventLock and may subscribe or unsubscribe themselves.
        lock (this.eventLock)
        {
            onVolumeNotification = this.onVolumeNotification;
        }

        onVolumeNotification?.Invoke(this, new AudioVolumeNotification(data.MasterVolume, data.Muted));
    }
}
