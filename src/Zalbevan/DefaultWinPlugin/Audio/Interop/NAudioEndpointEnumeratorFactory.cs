/*
 * Factory whose Create builds a new AudioEndpointEnumerator over a fresh NAudio MMDeviceEnumerator
 * on each call.
 */
namespace Zalbevan.DefaultWinPlugin.Audio.Interop
{
    using NAudio.CoreAudioApi;

    public class NAudioEndpointEnumeratorFactory : IAudioEndpointEnumeratorFactory
    {
        public IAudioEndpointEnumerator Create() => new AudioEndpointEnumerator(new MMDeviceEnumerator());
    }
}
