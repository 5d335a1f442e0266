/*
 * Raises DefaultEndpointChanged when a flow and role get a new default endpoint.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;

    public interface IAudioEndpointNotifier : IDisposable
    {
        event EventHandler<AudioDefaultEndpointChangedEventArgs> DefaultEndpointChanged;
    }
}
