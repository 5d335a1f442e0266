/*
 * Maps the plugin's flow, role, session state and disconnect values to NAudio's and back. NAudio's
 * All flow has no counterpart and throws.
 */
using System;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using AudioSessionState = Zalbevan.DefaultWinPlugin.Audio.AudioSessionState;

internal static class AudioEnumExtensions
{
    /// <summary>
    /// Anything other than Input maps to Render, so the plugin's two flows go to Capture and
    /// Render.
    /// </summary>
    public static DataFlow ToNAudio(AudioDataFlow flow) => flow == AudioDataFlow.Input ? DataFlow.Capture : DataFlow.Render;

    /// <summary>
    /// Communications is the fallback arm, so each of the three roles maps to its NAudio namesake,
    /// and ToAudioDeviceRole maps it back unchanged.
    /// </summary>
    public static Role ToNAudio(AudioDeviceRole role) => role switch
    {
        AudioDeviceRole.Console => Role.Console,
        AudioDeviceRole.Multimedia => Role.Multimedia,
        _ => Role.Communications,
    };

    /// <summary>
    /// The reverse of the flow mapping above: Input goes to Capture and comes back as Input.
    /// </summary>
    public static AudioDataFlow ToAudioDataFlow(DataFlow flow) => flow switch
    {
        DataFlow.Render => AudioDataFlow.Render,
        DataFlow.Capture => AudioDataFlow.Input,
        _ => throw new ArgumentOutOfRangeException(nameof(flow)),
    };

    /// <summary>
    /// Any role other than Console and Multimedia becomes Communications.
    /// </summary>
    public static AudioDeviceRole ToAudioDeviceRole(Role role) => role switch
    {
        Role.Console => AudioDeviceRole.Console,
        Role.Multimedia => AudioDeviceRole.Multimedia,
        _ => AudioDeviceRole.Communications,
    };

    /// <summary>
    /// Only Active and Expired are matched by name; every other state becomes Inactive.
    /// </summary>
    public static AudioSessionState ToAudioSessionState(NAudio.CoreAudioApi.Interfaces.AudioSessionState state) => state switch
    {
        NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateActive => AudioSessionState.AudioSessionStateActive,
        NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateExpired => AudioSessionState.AudioSessionStateExpired,
        _ => AudioSessionState.AudioSessionStateInactive,
    };

    /// <summary>
    /// ExclusiveModeOverride is the fallback, reached by NAudio's exclusive-mode reason and by any
    /// value not listed above.
    /// </summary>
    public static AudioSessionDisconnectCause ToAudioSessionDisconnectCause(AudioSessionDisconnectReason reason) => reason switch
    {
        AudioSessionDisconnectReason.DisconnectReasonDeviceRemoval => AudioSessionDisconnectCause.DeviceRemoval,
        AudioSessionDisconnectReason.DisconnectReasonServerShutdown => AudioSessionDisconnectCause.ServerShutdown,
        AudioSessionDisconnectReason.DisconnectReasonFormatChanged => AudioSessionDisconnectCause.FormatChanged,
        AudioSessionDisconnectReason.DisconnectReasonSessionLogoff => AudioSessionDisconnectCause.SessionLogoff,
        AudioSessionDisconnectReason.DisconnectReasonSessionDisconnected => AudioSessionDisconnectCause.SessionDisconnected,
        _ => AudioSessionDisconnectCause.ExclusiveModeOverride,
    };
}
