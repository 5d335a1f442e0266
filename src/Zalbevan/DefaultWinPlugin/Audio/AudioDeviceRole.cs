/*
 * The role for which an endpoint is the default: games and system sounds, music and movies, or
 * voice communication.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    public enum AudioDeviceRole
    {
        Console,
        Multimedia,
        Communications,
    }
}
