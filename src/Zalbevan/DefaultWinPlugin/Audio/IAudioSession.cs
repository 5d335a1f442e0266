/*
 * One application's audio session on an endpoint: identity, name, icon path, volume, mute and
 * state, and a listener registration for its events.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;

    public interface IAudioSession : IDisposable
    {
        String InstanceIdentifier { get; }

        Int32 ProcessId { get; }

        Boolean IsSystemSounds { get; }

        String DisplayName { get; }

        String IconPath { get; }

        Single Volume { get; set; }

        Boolean Mute { get; set; }

        AudioSessionState State { get; }

        void RegisterEvents(IAudioSessionListener listener);

        void UnregisterEvents(IAudioSessionListener listener);
    }
}
