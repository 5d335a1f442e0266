/*
 * Lists audio sessions, which callers refresh on demand, and raises SessionCreated when a new
 * session appears.
 */
namespace Zalbevan.DefaultWinPlugin.Audio
{
    using System;
    using System.Collections.Generic;

    public interface IAudioSessionManager
    {
        event EventHandler<EventArgs> SessionCreated;

        void RefreshSessions();

        IReadOnlyList<IAudioSession> GetSessions();
    }
}
