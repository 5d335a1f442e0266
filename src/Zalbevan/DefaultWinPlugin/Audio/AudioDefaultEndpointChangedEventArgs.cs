/*
 * Read-only event data naming which data flow and device role got a new default endpoint, together
 * with that endpoint's id.
 */
using System;

namespace Zalbevan.DefaultWinPlugin.Audio
{
    public class AudioDefaultEndpointChangedEventArgs : EventArgs
    {
        public AudioDataFlow Flow { get; }

        public AudioDeviceRole Role { get; }

        public String EndpointId { get; }

        public AudioDefaultEndpointChangedEventArgs(AudioDataFlow flow, AudioDeviceRole role, String endpointId)
        {
            this.Flow = flow;
            this.Role = role;
            this.EndpointId = endpointId;
        }
    }
}
