/*
 * The direction of an audio endpoint: Render plays sound, Input records it.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    public enum AudioDataFlow
    {
        Render,
        Input,
    }
}
