/*
 * Matches two endpoints by id via EqualsNoCase; a null first endpoint or an empty id never
 * matches.
 */
using System;

using Zalbevan;
using Zalbevan.DefaultWinPlugin.Audio;

internal static class AudioEndpointExtensions
{
    public static Boolean IsSameAs(this IAudioEndpoint thisDevice, IAudioEndpoint otherDevice)
    {
        var thisDeviceId = thisDevice?.Id;
        return !thisDeviceId.IsNullOrEmpty() && thisDeviceId.EqualsNoCase(otherDevice?.Id);
    }
}
