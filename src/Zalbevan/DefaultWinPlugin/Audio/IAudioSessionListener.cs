/*
 * Callbacks for one audio session: volume and mute arrive together, then name, icon path and state
 * changes, and disconnection with its cause.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;

    public interface IAudioSessionListener
    {
        void OnVolumeChanged(Single volume, Boolean mute);

        void OnDisplayNameChanged(String displayName);

        void OnIconPathChanged(String iconPath);

        void OnStateChanged(AudioSessionState state);

        void OnDisconnected(AudioSessionDisconnectCause cause);
    }
}
