/*
 * Adapts NAudio's MMDeviceEnumerator to IAudioEndpointEnumerator. It maps the plugin's flow and
 * role values to NAudio's, wraps the devices it finds in AudioEndpoint, and creates notifiers for
 * default-device changes.
 */
using System;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;

internal class AudioEndpointEnumerator : IAudioEndpointEnumerator, IDisposable
{
    private readonly MMDeviceEnumerator nAudioMmEnumerator;

    public AudioEndpointEnumerator(MMDeviceEnumerator nAudioMmEnumerator)
    {
        this.nAudioMmEnumerator = nAudioMmEnumerator;
    }

    public bool TryGetDefaultEndpoint(AudioDataFlow flow, AudioDeviceRole role, out IAudioEndpoint audioEndpoint)
    {
        // Each successful call creates a new AudioEndpoint owned by the caller; on failure the out
        // value is null and false is returned.
        if (this.nAudioMmEnumerator.TryGetDefaultAudioEndpoint(AudioEnumExtensions.ToNAudio(flow), AudioEnumExtensions.ToNAudio(role), out var nAudioMmDevice) == false)
        {
            audioEndpoint = null;
            return false;
        }

        audioEndpoint = new AudioEndpoint(nAudioMmDevice);
        return true;
    }

    public IAudioEndpointNotifier CreateNotifier()
    {
        return new AudioEndpointNotifier(this.nAudioMmEnumerator.CreateNotificationClient(false));
    }

    public void Dispose()
    {
        this.nAudioMmEnumerator.Dispose();
    }
}
