/*
 * Creates a new endpoint enumerator on each call.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    public interface IAudioEndpointEnumeratorFactory
    {
        IAudioEndpointEnumerator Create();
    }
}
