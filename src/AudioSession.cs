/*
 * Adapts an NAudio AudioSessionControl to IAudioSession. Values are read and written straight
 * through. RegisterEvents hands NAudio an events handler that passes volume and mute, name, icon
 * path, state and disconnect to the listener; one listener is registered at a time.
 */
using System;
using Zalbevan.DefaultWinPlugin.Audio;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using AudioSessionState = Zalbevan.DefaultWinPlugin.Audio.AudioSessionState;

internal class AudioSession : IAudioSession
{
    private readonly AudioSessionControl control;
    /// <summary>
    /// The handler from the latest RegisterEvents call, kept so the same object can be handed to
    /// UnRegisterEventClient. It is null when none is registered.
    /// </summary>
    private EventsHandler eventsHandler;

    public AudioSession(AudioSessionControl control)
    {
        this.control = control;
    }

    public String InstanceIdentifier => this.control.GetSessionInstanceIdentifier;

    public Int32 ProcessId => (Int32)this.control.GetProcessID;

    public Boolean IsSystemSounds => this.control.IsSystemSoundsSession;

    public String DisplayName => this.control.DisplayName;

    public String IconPath => this.control.IconPath;

    /// <summary>
    /// Reads and writes go straight to the session's SimpleAudioVolume, on NAudio's 0.0 to 1.0
    /// scale.
    /// </summary>
    public Single Volume
    {
        get => this.control.SimpleAudioVolume.Volume;
        set { this.control.SimpleAudioVolume.Volume = value; }
    }

    public Boolean Mute
    {
        get => this.control.SimpleAudioVolume.Mute;
        set { this.control.SimpleAudioVolume.Mute = value; }
    }

    /// <summary>
    /// The NAudio state is converted on every read and never cached.
    /// </summary>
    public AudioSessionState State => AudioEnumExtensions.ToAudioSessionState(this.control.State);

    public void RegisterEvents(IAudioSessionListener listener)
    {
        // Each call replaces the stored handler, so only the most recent listener can later be
        // unregistered.
        this.eventsHandler = new EventsHandler(listener);
        this.control.RegisterEventClient(this.eventsHandler);
    }

    public void UnregisterEvents(IAudioSessionListener listener)
    {
        // Nothing happens unless the listener is the same reference as the registered one, so an
        // unknown listener or a second call is ignored.
        if (this.eventsHandler?.Listener == listener)
        {
            this.control.UnRegisterEventClient(this.eventsHandler);
            this.eventsHandler = null;
        }
    }

    public void Dispose() => this.control.Dispose();

    private class EventsHandler : IAudioSessionEventsHandler
    {
        public EventsHandler(IAudioSessionListener listener) => this.Listener = listener;

        public IAudioSessionListener Listener { get; }

        /// <summary>
        /// Volume and mute arrive together in one callback and are passed on together.
        /// </summary>
        public void OnVolumeChanged(float volume, bool isMuted) => this.Listener.OnVolumeChanged(volume, isMuted);

        public void OnDisplayNameChanged(string displayName) => this.Listener.OnDisplayNameChanged(displayName);

        public void OnIconPathChanged(string iconPath) => this.Listener.OnIconPathChanged(iconPath);

        public void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex)
        {
            // Channel volumes are not shown.
        }

        public void OnGroupingParamChanged(ref Guid groupingId)
        {
            // Grouping is not shown.
        }

        /// <summary>
        /// States other than Active and Expired reach the listener as Inactive.
        /// </summary>
        public void OnStateChanged(NAudio.CoreAudioApi.Interfaces.AudioSessionState state) => this.Listener.OnStateChanged(AudioEnumExtensions.ToAudioSessionState(state));

        /// <summary>
        /// A reason not matched in AudioEnumExtensions arrives as ExclusiveModeOverride.
        /// </summary>
        public void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason) => this.Listener.OnDisconnected(AudioEnumExtensions.ToAudioSessionDisconnectCause(disconnectReason));
    }
}
