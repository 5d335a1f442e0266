/*
 * The state of an audio session.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    public enum AudioSessionState
    {
        AudioSessionStateInactive,
        AudioSessionStateActive,
        AudioSessionStateExpired,
    }
}
