/*
 * Adapts the session manager of an NAudio MMDevice to IAudioSessionManager. Sessions are listed
 * from the last refresh, each wrapped in a new AudioSession owned by the caller. NAudio's session
 * creation callback stays attached only while SessionCreated has a handler.
 */
using System;
using System.Collections.Generic;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;

internal class DeviceSessionManager : IAudioSessionManager
{
    private readonly MMDevice nAudioMmDevice;
    private readonly object eventLock = new object();
    private EventHandler<EventArgs> onSessionCreated;

    public DeviceSessionManager(MMDevice nAudioMmDevice)
    {
        this.nAudioMmDevice = nAudioMmDevice;
    }

    public event EventHandler<EventArgs> SessionCreated
    {
        add
        {
            lock (this.eventLock)
            {
                if (this.onSessionCreated == null)
                {
                    this.nAudioMmDevice.AudioSessionManager.OnSessionCreated += this.OnNAudioSessionCreated;
                }

                this.onSessionCreated += value;
            }
        }
        remove
        {
            lock (this.eventLock)
            {
                this.onSessionCreated -= value;

                if (this.onSessionCreated == null)
                {
                    this.nAudioMmDevice.AudioSessionManager.OnSessionCreated -= this.OnNAudioSessionCreated;
                }
            }
        }
    }

    public void RefreshSessions() => this.nAudioMmDevice.AudioSessionManager.RefreshSessions();

    public IReadOnlyList<IAudioSession> GetSessions()
    {
        var nAudioSessions = this.nAudioMmDevice.AudioSessionManager.Sessions;
        var sessions = new List<IAudioSession>(nAudioSessions.Count);
        for (var i = 0; i < nAudioSessions.Count; i++)
        {
            sessions.Add(new AudioSession(nAudioSessions[i]));
        }

        return sessions;
    }

    private void OnNAudioSessionCreated(object sender, AudioSessionControl newSession)
    {
        // Only the news is passed on; the listener re-reads the sessions to find the new one.
        newSession.Dispose();

        EventHandler<EventArgs> onSessionCreated;
        lock (this.eventLock)
        {
            onSessionCreated = this.onSessionCreated;
        }

        onSessionCreated?.Invoke(this, EventArgs.Empty);
    }
}
