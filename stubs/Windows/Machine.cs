/*
 * Stand-in for the state of a Windows machine: audio endpoints with their sessions, and monitors.
 * It is read from the JSON file named by STANDIN_MACHINE, else from machine.json beside this
 * assembly. Every change prints one "[windows] ..." line. The methods marked "from outside" are
 * for tests only: they change the machine the way another program or the user would, raising the
 * notifications Windows raises.
 */
namespace WindowsStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    using NAudio.CoreAudioApi;
    using NAudio.CoreAudioApi.Interfaces;

    public class SessionState
    {
        public String InstanceId { get; set; }
        public UInt32 ProcessId { get; set; }
        public Boolean SystemSounds { get; set; }
        public String DisplayName { get; set; }
        public String IconPath { get; set; }
        public Single Volume { get; set; } = 1;
        public Boolean Mute { get; set; }
        public AudioSessionState State { get; set; } = AudioSessionState.AudioSessionStateActive;

        /// <summary>
        /// When not 0, the HRESULT with which reading the session's volume fails.
        /// </summary>
        public Int32 Error { get; set; }

        internal readonly List<IAudioSessionEventsHandler> Handlers = new List<IAudioSessionEventsHandler>();

        internal IAudioSessionEventsHandler[] GetHandlers()
        {
            lock (Machine.SyncRoot)
            {
                return this.Handlers.ToArray();
            }
        }
    }

    public class EndpointState
    {
        public String Id { get; set; }
        public DataFlow Flow { get; set; }
        public Boolean Default { get; set; }
        public String FriendlyName { get; set; }
        public String IconPath { get; set; }
        public Single Volume { get; set; }
        public Boolean Mute { get; set; }
        public List<SessionState> Sessions { get; set; } = new List<SessionState>();

        internal AudioEndpointVolumeNotificationDelegate VolumeNotification;
        internal AudioSessionManager.SessionCreatedDelegate SessionCreated;
    }

    public class MonitorState
    {
        public String InstanceName { get; set; }
        public Boolean Active { get; set; }
        public Byte Brightness { get; set; }
    }

    public class MachineState
    {
        public List<EndpointState> Endpoints { get; set; } = new List<EndpointState>();
        public List<MonitorState> Monitors { get; set; } = new List<MonitorState>();
    }

    public static class Machine
    {
        internal static readonly Object SyncRoot = new Object();
        internal static readonly List<MMDeviceNotificationClient> NotificationClients = new List<MMDeviceNotificationClient>();
        private static MachineState state;

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public static MachineState State
        {
            get
            {
                lock (SyncRoot)
                {
                    return state ??= Read(Environment.GetEnvironmentVariable("STANDIN_MACHINE") is { Length: > 0 } path
                        ? path
                        : Path.Combine(AppContext.BaseDirectory, "machine.json"));
                }
            }
        }

        /// <summary>
        /// Replaces the whole machine with the one in the JSON text (tests start from their own).
        /// </summary>
        public static void Load(String json)
        {
            lock (SyncRoot)
            {
                state = JsonSerializer.Deserialize<MachineState>(json, Options);
            }
        }

        private static MachineState Read(String path) => JsonSerializer.Deserialize<MachineState>(File.ReadAllText(path), Options);

        public static EndpointState Endpoint(String id) => State.Endpoints.First(e => e.Id == id);

        public static SessionState Session(String instanceId) => State.Endpoints.SelectMany(e => e.Sessions).First(s => s.InstanceId == instanceId);

        public static void Print(String line) => Console.WriteLine("[windows] " + line);

        public static String Format(Single value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Windows refuses a scalar volume outside 0.0 to 1.0.
        /// </summary>
        private static void CheckVolume(Single volume)
        {
            if (volume < 0 || volume > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(volume));
            }
        }

        /// <summary>
        /// Sets an endpoint's volume and mute and notifies every registered volume callback, as the
        /// endpoint volume interface does for a change made by any program.
        /// </summary>
        internal static void SetEndpointVolume(EndpointState endpoint, Single volume, Boolean mute)
        {
            CheckVolume(volume);
            lock (SyncRoot)
            {
                endpoint.Volume = volume;
                endpoint.Mute = mute;
            }

            Print($"{endpoint.FriendlyName} volume {Format(volume)} mute {mute}");
            endpoint.VolumeNotification?.Invoke(new AudioVolumeNotificationData(Guid.Empty, mute, volume, new[] { volume }, Guid.Empty));
        }

        internal static void SetSessionVolume(SessionState session, Single volume, Boolean mute)
        {
            CheckVolume(volume);
            lock (SyncRoot)
            {
                session.Volume = volume;
                session.Mute = mute;
            }

            Print($"session {session.DisplayName} volume {Format(volume)} mute {mute}");
            foreach (var handler in session.GetHandlers())
            {
                handler.OnVolumeChanged(volume, mute);
            }
        }

        /// <summary>
        /// From outside: the user makes another endpoint (null: none, the last one was unplugged)
        /// the default of a flow. Windows reports it once for each role.
        /// </summary>
        public static void SwitchDefault(DataFlow flow, String endpointId)
        {
            MMDeviceNotificationClient[] clients;
            lock (SyncRoot)
            {
                foreach (var endpoint in State.Endpoints.Where(e => e.Flow == flow))
                {
                    endpoint.Default = endpoint.Id == endpointId;
                }

                clients = NotificationClients.ToArray();
            }

            Print($"default {flow} device is now {endpointId ?? "none"}");
            foreach (var role in new[] { Role.Console, Role.Multimedia, Role.Communications })
            {
                foreach (var client in clients)
                {
                    client.RaiseDefaultDeviceChanged(new DefaultDeviceChangedEventArgs(flow, role, endpointId));
                }
            }
        }

        /// <summary>
        /// From outside: another program changes an endpoint's volume or mute.
        /// </summary>
        public static void ChangeEndpointVolume(String endpointId, Single volume, Boolean mute) => SetEndpointVolume(Endpoint(endpointId), volume, mute);

        /// <summary>
        /// From outside: the user changes a session's volume or mute in another mixer.
        /// </summary>
        public static void ChangeSessionVolume(String instanceId, Single volume, Boolean mute) => SetSessionVolume(Session(instanceId), volume, mute);

        /// <summary>
        /// From outside: a program starts playing on an endpoint, creating a session.
        /// </summary>
        public static void CreateSession(String endpointId, SessionState session)
        {
            var endpoint = Endpoint(endpointId);
            lock (SyncRoot)
            {
                endpoint.Sessions.Add(session);
            }

            Print($"session {session.DisplayName} created");
            endpoint.SessionCreated?.Invoke(endpoint, new AudioSessionControl(session));
        }

        /// <summary>
        /// From outside: a session's state changes, for example to expired when its program ends.
        /// </summary>
        public static void ChangeSessionState(String instanceId, AudioSessionState newState)
        {
            var session = Session(instanceId);
            lock (SyncRoot)
            {
                session.State = newState;
            }

            Print($"session {session.DisplayName} state {newState}");
            foreach (var handler in session.GetHandlers())
            {
                handler.OnStateChanged(newState);
            }
        }

        /// <summary>
        /// From outside: a session is disconnected and leaves its endpoint.
        /// </summary>
        public static void DisconnectSession(String instanceId, AudioSessionDisconnectReason reason)
        {
            var session = Session(instanceId);
            lock (SyncRoot)
            {
                State.Endpoints.ForEach(e => e.Sessions.Remove(session));
            }

            Print($"session {session.DisplayName} disconnected ({reason})");
            foreach (var handler in session.GetHandlers())
            {
                handler.OnSessionDisconnected(reason);
            }
        }
    }
}
