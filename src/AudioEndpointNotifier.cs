/*
 * Turns NAudio default-device callbacks into DefaultEndpointChanged events carrying the plugin's
 * flow and role values and the new device id. It subscribes to the notification client in its
 * constructor. Dispose unsubscribes before disposing the client.
 */
using System;
using Zalbevan;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;
using BaseMMNotificationClient = NAudio.CoreAudioApi.MMDeviceNotificationClient;

internal class AudioEndpointNotifier : IAudioEndpointNotifier, IDisposable
{
    private readonly BaseMMNotificationClient notificationClient;

    public AudioEndpointNotifier(BaseMMNotificationClient client)
    {
        this.notificationClient = client;
        this.notificationClient.DefaultDeviceChanged += this.OnNAudioDefaultDeviceChanged;
    }

    public event EventHandler<AudioDefaultEndpointChangedEventArgs> DefaultEndpointChanged;

    public void Dispose()
    {
        // Teardown errors are logged rather than thrown, so Dispose never fails its caller.
        try
        {
            this.notificationClient.DefaultDeviceChanged -= this.OnNAudioDefaultDeviceChanged;
            this.notificationClient.Dispose();
        }
        catch (Exception ex)
        {
            Tracer.Error(ex, $"{nameof(AudioEndpointNotifier)} Disposing failed.");
        }
    }

    private void OnNAudioDefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
    {
        // Nothing is raised when there are no subscribers; the device id is passed through
        // unchanged.
        this.DefaultEndpointChanged?.Invoke(this, new AudioDefaultEndpointChangedEventArgs(AudioEnumExtensions.ToAudioDataFlow(e.Flow), AudioEnumExtensions.ToAudioDeviceRole(e.Role), e.DeviceId));
    }
}
