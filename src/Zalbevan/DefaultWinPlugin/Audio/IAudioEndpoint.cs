/*
 * One audio endpoint: its id, friendly name and icon path, its volume control and its session
 * manager. The caller that receives one owns it and disposes it.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;

    public interface IAudioEndpoint : IDisposable
    {
        String Id { get; }

        String FriendlyName { get; }

        String IconPath { get; }

        IAudioEndpointVolume EndpointVolume { get; }

        IAudioSessionManager SessionManager { get; }
    }
}
