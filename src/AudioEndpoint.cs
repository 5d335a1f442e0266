/*
 * Wraps one NAudio MMDevice as an IAudioEndpoint and pairs it with volume and session wrappers
 * built over the same device. The id is read once at construction, while the friendly name and
 * icon path are read from the device on every access.
 */
using System;
using Zalbevan;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;

internal class AudioEndpoint : IAudioEndpoint, IDisposable
{
    public AudioEndpoint(MMDevice device)
    {
        this.endpoint = device;
        this.endpointVolume = new AudioEndpointVolume(device);
        this.endpointSessionManager = new DeviceSessionManager(device);
        // ReadId returns null instead of throwing, so an endpoint whose id cannot be read is still
        // constructed.
        this.id = ReadId(device);
    }

    public String Id => this.id;

    public String FriendlyName => this.endpoint.FriendlyName;

    public String IconPath => this.endpoint.IconPath;

    public IAudioEndpointVolume EndpointVolume => this.endpointVolume;

    public IAudioSessionManager SessionManager => this.endpointSessionManager;


    public void Dispose()
    {
        // Only the MMDevice is disposed; the volume and session wrappers are left as they are.
        this.endpoint.Dispose();
    }

    private readonly String id;
    private readonly MMDevice endpoint;
    private readonly AudioEndpointVolume endpointVolume;
    private readonly DeviceSessionManager endpointSessionManager;

    /// <summary>
    /// Read the ID from the native device.
    /// </summary>
    /// <returns>The device ID</returns>
    private static String ReadId(MMDevice device)
    {
        try
        {
            return device.ID;
        }
        catch (Exception ex)
        {
            Tracer.Error(ex, "Failed to read audio device ID.");
        }
        return null;
    }
}
