/*
 * Why an audio session was disconnected.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    public enum AudioSessionDisconnectCause
    {
        DeviceRemoval,
        ServerShutdown,
        FormatChanged,
        SessionLogoff,
        SessionDisconnected,
        ExclusiveModeOverride,
    }
}
