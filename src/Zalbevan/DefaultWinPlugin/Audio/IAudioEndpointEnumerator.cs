/*
 * Finds the default endpoint for a flow and role, and creates notifiers of default changes.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;

    public interface IAudioEndpointEnumerator : IDisposable
    {
        Boolean TryGetDefaultEndpoint(AudioDataFlow flow, AudioDeviceRole role, out IAudioEndpoint audioEndpoint);

        IAudioEndpointNotifier CreateNotifier();
    }
}
