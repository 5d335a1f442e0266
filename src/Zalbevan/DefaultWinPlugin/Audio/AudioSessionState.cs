/*
 * The state of an audio session. AudioSessionStateKind is the same type under a second name.
 */
global using AudioSessionStateKind = Zalbevan.DefaultWinPlugin.Audio.AudioSessionState;

namespace Zalbevan.DefaultWinPlugin.Audio
{
    public enum AudioSessionState
    {
        AudioSessionStateInactive,
        AudioSessionStateActive,
        AudioSessionStateExpired,
    }
}
