/*
 * Stand-in for Windows Core Audio at the NAudio.CoreAudioApi surface the plugin calls, with the
 * names and signatures of NAudio.Wasapi 3.3.0. Devices, volumes and sessions live in Machine;
 * each wrapper here reads and writes that state, and changes are notified back as Windows does.
 */
namespace NAudio.CoreAudioApi.Interfaces
{
    using System;

    public enum AudioSessionState
    {
        AudioSessionStateInactive = 0,
        AudioSessionStateActive = 1,
        AudioSessionStateExpired = 2,
    }

    public enum AudioSessionDisconnectReason
    {
        DisconnectReasonDeviceRemoval = 0,
        DisconnectReasonServerShutdown = 1,
        DisconnectReasonFormatChanged = 2,
        DisconnectReasonSessionLogoff = 3,
        DisconnectReasonSessionDisconnected = 4,
        DisconnectReasonExclusiveModeOverride = 5,
    }

    public interface IAudioSessionEventsHandler
    {
        void OnVolumeChanged(Single volume, Boolean isMuted);

        void OnDisplayNameChanged(String displayName);

        void OnIconPathChanged(String iconPath);

        void OnChannelVolumeChanged(UInt32 channelCount, IntPtr newVolumes, UInt32 channelIndex);

        void OnGroupingParamChanged(ref Guid groupingId);

        void OnStateChanged(AudioSessionState state);

        void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason);
    }
}

namespace NAudio.CoreAudioApi
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;

    using NAudio.CoreAudioApi.Interfaces;
    using WindowsStandIn;

    public enum DataFlow
    {
        Render,
        Capture,
        All,
    }

    public enum Role
    {
        Console,
        Multimedia,
        Communications,
    }

    public class MMDeviceEnumerator : IDisposable
    {
        /// <summary>
        /// The role argument is ignored: the first endpoint of the flow marked Default is returned
        /// for every role. On Windows each role can have its own default device, so the
        /// communications default can differ from the console one.
        /// </summary>
        public Boolean TryGetDefaultAudioEndpoint(DataFlow dataFlow, Role role, out MMDevice device)
        {
            var endpoint = Machine.State.Endpoints.FirstOrDefault(e => e.Flow == dataFlow && e.Default);
            device = endpoint == null ? null : new MMDevice(endpoint);
            return device != null;
        }

        public MMDeviceNotificationClient CreateNotificationClient(Boolean includeDeviceState) => new MMDeviceNotificationClient();

        public void Dispose()
        {
        }
    }

    public class DeviceNotificationEventArgs : EventArgs
    {
        public DeviceNotificationEventArgs(String deviceId) => this.DeviceId = deviceId;

        public String DeviceId { get; }
    }

    public class DefaultDeviceChangedEventArgs : DeviceNotificationEventArgs
    {
        public DefaultDeviceChangedEventArgs(DataFlow flow, Role role, String defaultDeviceId)
            : base(defaultDeviceId)
        {
            this.Flow = flow;
            this.Role = role;
        }

        public DataFlow Flow { get; }

        public Role Role { get; }
    }

    /// <summary>
    /// Registered with the machine from creation until Dispose, as an IMMNotificationClient is.
    /// </summary>
    public class MMDeviceNotificationClient : IDisposable
    {
        internal MMDeviceNotificationClient()
        {
            lock (Machine.SyncRoot)
            {
                Machine.NotificationClients.Add(this);
            }
        }

        public event EventHandler<DefaultDeviceChangedEventArgs> DefaultDeviceChanged;

        internal void RaiseDefaultDeviceChanged(DefaultDeviceChangedEventArgs e) => this.DefaultDeviceChanged?.Invoke(this, e);

        public void Dispose()
        {
            lock (Machine.SyncRoot)
            {
                Machine.NotificationClients.Remove(this);
            }
        }
    }

    public class MMDevice : IDisposable
    {
        private readonly EndpointState endpoint;
        private Boolean disposed;

        internal MMDevice(EndpointState endpoint)
        {
            this.endpoint = endpoint;
            this.AudioEndpointVolume = new AudioEndpointVolume(endpoint);
            this.AudioSessionManager = new AudioSessionManager(endpoint);
        }

        public String ID => this.Live.Id;

        public String FriendlyName => this.Live.FriendlyName;

        public String IconPath => this.Live.IconPath;

        public AudioEndpointVolume AudioEndpointVolume { get; }

        public AudioSessionManager AudioSessionManager { get; }

        /// <summary>
        /// A released device, like a released COM object, can no longer be read.
        /// </summary>
        private EndpointState Live => this.disposed ? throw new ObjectDisposedException(nameof(MMDevice)) : this.endpoint;

        public void Dispose() => this.disposed = true;
    }

    public delegate void AudioEndpointVolumeNotificationDelegate(AudioVolumeNotificationData data);

    public class AudioVolumeNotificationData
    {
        /// <summary>
        /// Only muted and master volume are kept. The event context, channel volumes and guid
        /// passed in are dropped, while NAudio's class also exposes them.
        /// </summary>
        public AudioVolumeNotificationData(Guid eventContext, Boolean muted, Single masterVolume, Single[] channelVolume, Guid guid)
        {
            this.Muted = muted;
            this.MasterVolume = masterVolume;
        }

        public Boolean Muted { get; }

        public Single MasterVolume { get; }
    }

    public class AudioEndpointVolume
    {
        private readonly EndpointState endpoint;

        internal AudioEndpointVolume(EndpointState endpoint) => this.endpoint = endpoint;

        public Single MasterVolumeLevelScalar
        {
            get => this.endpoint.Volume;
            set => Machine.SetEndpointVolume(this.endpoint, value, this.endpoint.Mute);
        }

        public Boolean Mute
        {
            get => this.endpoint.Mute;
            set => Machine.SetEndpointVolume(this.endpoint, this.endpoint.Volume, value);
        }

        public event AudioEndpointVolumeNotificationDelegate OnVolumeNotification
        {
            add { lock (Machine.SyncRoot) { this.endpoint.VolumeNotification += value; } }
            remove { lock (Machine.SyncRoot) { this.endpoint.VolumeNotification -= value; } }
        }
    }

    public class AudioSessionManager
    {
        public delegate void SessionCreatedDelegate(Object sender, AudioSessionControl newSession);

        private readonly EndpointState endpoint;

        internal AudioSessionManager(EndpointState endpoint)
        {
            this.endpoint = endpoint;
            this.RefreshSessions();
        }

        public SessionCollection Sessions { get; private set; }

        public event SessionCreatedDelegate OnSessionCreated
        {
            add { lock (Machine.SyncRoot) { this.endpoint.SessionCreated += value; } }
            remove { lock (Machine.SyncRoot) { this.endpoint.SessionCreated -= value; } }
        }

        public void RefreshSessions()
        {
            lock (Machine.SyncRoot)
            {
                this.Sessions = new SessionCollection(this.endpoint.Sessions.ToArray());
            }
        }
    }

    public class SessionCollection
    {
        private readonly SessionState[] sessions;

        internal SessionCollection(SessionState[] sessions) => this.sessions = sessions;

        public Int32 Count => this.sessions.Length;

        public AudioSessionControl this[Int32 index] => new AudioSessionControl(this.sessions[index]);
    }

    public class SimpleAudioVolume
    {
        private readonly SessionState session;

        internal SimpleAudioVolume(SessionState session) => this.session = session;

        public Single Volume
        {
            get => this.session.Error != 0 ? throw new COMException("Session volume unavailable", this.session.Error) : this.session.Volume;
            set => Machine.SetSessionVolume(this.session, value, this.session.Mute);
        }

        public Boolean Mute
        {
            get => this.session.Mute;
            set => Machine.SetSessionVolume(this.session, this.session.Volume, value);
        }
    }

    public class AudioSessionControl : IDisposable
    {
        private readonly SessionState session;

        internal AudioSessionControl(SessionState session)
        {
            this.session = session;
            this.SimpleAudioVolume = new SimpleAudioVolume(session);
        }

        public SimpleAudioVolume SimpleAudioVolume { get; }

        public AudioSessionState State => this.session.State;

        public String DisplayName => this.session.DisplayName;

        public String IconPath => this.session.IconPath;

        public String GetSessionInstanceIdentifier => this.session.InstanceId;

        public UInt32 GetProcessID => this.session.ProcessId;

        public Boolean IsSystemSoundsSession => this.session.SystemSounds;

        public void RegisterEventClient(IAudioSessionEventsHandler eventClient)
        {
            lock (Machine.SyncRoot)
            {
                this.session.Handlers.Add(eventClient);
            }
        }

        public void UnRegisterEventClient(IAudioSessionEventsHandler eventClient)
        {
            lock (Machine.SyncRoot)
            {
                this.session.Handlers.Remove(eventClient);
            }
        }

        /// <summary>
        /// Empty in this stub, so handlers added through RegisterEventClient stay registered after
        /// Dispose; NAudio's Dispose unregisters the session's event client.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
