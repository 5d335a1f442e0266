/*
 * Keeps the list of audio sessions on one endpoint, each wrapped as a VolumeMixerApplication and
 * keyed by its session instance identifier. Open binds either to a fixed endpoint or to the
 * default device from VolumeMixerDevices, following later default changes in the same direction.
 * SetDevice always detaches and disposes the old device's applications before loading the new one.
 * Session creation, state changes and disconnects restart a 100 ms one-shot timer, so a burst of
 * them collapses into one rebuild. ApplicationsChanged is raised only when that rebuild added or
 * removed something, while per-application detail and volume changes are forwarded as
 * PropertiesChanged and VolumeChanged.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;

    using Zalbevan.DefaultWinPlugin.Audio;

    public partial class VolumeMixerApplications : IDisposable
    {
        private readonly ConcurrentDictionaryNoCase<VolumeMixerApplication> _applications = new ConcurrentDictionaryNoCase<VolumeMixerApplication>();
        /// <summary>
        /// One-shot debounce timer whose Elapsed runs the deferred rebuild.
        /// </summary>
        private readonly Timer _updateTimer;
        /// <summary>
        /// Set only by Open(VolumeMixerDevices), so it stays null when opened on a fixed endpoint
        /// and default changes are then ignored.
        /// </summary>
        private VolumeMixerDevices _devices;
        private readonly Boolean _isInputDevice;

        private IAudioEndpoint _device;
        private EventHandler<EventArgs> _applicationsChanged;
        private EventHandler<VolumeMixerItemEventArgs> _propertiesChanged;
        private EventHandler<VolumeMixerItemEventArgs> _volumeChanged;

        private Boolean _isDisposed;

        public event EventHandler<EventArgs> ApplicationsChanged
        {
            add => EventHelpers.AddWithLock(ref this._applicationsChanged, value);
            remove => EventHelpers.RemoveWithLock(ref this._applicationsChanged, value);
        }

        public event EventHandler<VolumeMixerItemEventArgs> PropertiesChanged
        {
            add => EventHelpers.AddWithLock(ref this._propertiesChanged, value);
            remove => EventHelpers.RemoveWithLock(ref this._propertiesChanged, value);
        }

        public event EventHandler<VolumeMixerItemEventArgs> VolumeChanged
        {
            add => EventHelpers.AddWithLock(ref this._volumeChanged, value);
            remove => EventHelpers.RemoveWithLock(ref this._volumeChanged, value);
        }

        public VolumeMixerApplications(Boolean isInputDevice)
        {
            this._isInputDevice = isInputDevice;

            // With AutoReset false the timer fires once per restart, 100 ms after the last
            // Update(true).
            this._updateTimer = new Timer(100);
            this._updateTimer.Elapsed += (sender, e) => UpdateDelayed();
            this._updateTimer.AutoReset = false;
        }

        /// <summary>
        /// A fixed endpoint: the list is loaded synchronously without raising ApplicationsChanged,
        /// and default-device changes are not followed.
        /// </summary>
        public void Open(IAudioEndpoint endpoint) => SetDevice(endpoint, false);

        public void Open(VolumeMixerDevices devices)
        {
            this._devices = devices;

            // The initial load is synchronous and silent, and the subscription follows it.
            SetDevice(this._devices.GetDefaultDevice(this._isInputDevice), false);

            this._devices.DefaultDeviceChanged += this.OnDefaultDeviceChanged;
        }

        public void Close()
        {
            // Stops a pending deferred rebuild before the device is dropped.
            this._updateTimer.Enabled = false;

            // A null device only unsubscribes and disposes every current application.
            SetDevice(null, false);

            if (this._devices != null)
            {
                this._devices.DefaultDeviceChanged -= this.OnDefaultDeviceChanged;
                this._devices = null;
            }
        }

        public void Refresh() => this.Update(true);

        /// <summary>
        /// With refresh true the rebuild waits for the timer, so after a default-device change the
        /// list stays empty for about 100 ms before the new sessions appear.
        /// </summary>
        private void SetDevice(IAudioEndpoint device, Boolean refresh)
        {
            if (this._device != null)
            {
                try
                {
                    this._device.SessionManager.SessionCreated -= this.OnSessionCreated;
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Could not unsubscribe from SessionCreated event");
                }

                // Applications are disposed while the old device reference is still held.
                this.Clear();

                this._device = null;
            }

            if (device != null)
            {
                this._device = device;

                // Runs before subscribing to SessionCreated.
                this.Update(refresh);

                try
                {
                    this._device.SessionManager.SessionCreated += this.OnSessionCreated;
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Could not subscribe to SessionCreated event");
                }
            }
        }

        private void OnDefaultDeviceChanged(Object sender, VolumeMixerDeviceEventArgs e)
        {
            // VolumeMixerDevices raises this for both playback and recording, so changes in the
            // other direction are ignored.
            if (this._isInputDevice != e.IsInputDevice)
            {
                return;
            }

            // After Close _devices is null, so a late event passes null and SetDevice only clears.
            SetDevice(this._devices?.GetDefaultDevice(this._isInputDevice), true);
        }

        public IEnumerable<VolumeMixerApplication> GetAll() => this._applications.Values.AsEnumerable();

        /// <summary>
        /// Returns null when no application has this identifier.
        /// </summary>
        public VolumeMixerApplication GetOne(String sessionId) => this._applications.TryGetValue(sessionId, out var application) 
            ? application 
            : null;

        public Boolean TryGetOne(String sessionId, out VolumeMixerApplication application) => this._applications.TryGetValueSafe(sessionId, out application);

        private void Clear()
        {
            try
            {
                // Keys are copied first because RemoveApplication removes entries from the map
                // being iterated.
                var keys = this._applications.Keys.ToArray();
                for (var i = 0; i < keys.Length; i++)
                {
                    var key = keys[i];

                    this.RemoveApplication(key);
                }

                this._applications.Clear();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex);
            }
        }

        /// <summary>
        /// notify true restarts the timer instead of rebuilding now: turning it off and on resets
        /// the 100 ms wait, so three sessions created 30 ms apart give one rebuild 100 ms after the
        /// third. notify false rebuilds synchronously and raises nothing. The return value is false
        /// only when an exception escapes here.
        /// </summary>
        private Boolean Update(Boolean notify)
        {
            try
            {
                if (notify)
                {
                    this._updateTimer.Enabled = false;
                    this._updateTimer.Enabled = true;

                    return true;
                }

                this.Update();

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Could not update list of applications. Notify: {notify}");
                return false;
            }
        }

        private void UpdateDelayed()
        {
            this._updateTimer.Enabled = false;

            // The event fires only when the rebuild reports an addition or removal. The handler is
            // read into a local so an unsubscribe between the check and the call cannot leave it
            // null.
            if (this.Update())
            {
                var handler = this._applicationsChanged;
                if (handler != null)
                {
                    Helpers.BeginInvoke(handler, this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the device's current sessions and returns true if any application
        /// was added or removed. Every session not handed to a VolumeMixerApplication is disposed
        /// here, and any exception yields false.
        /// </summary>
        private Boolean Update()
        {
            try
            {
                Tracer.Verbose("Updating list of applications");

                if (this._device is { } device)
                {
                    // Read once and compared against every session.
                    var deviceId = device.Id;

                    device.SessionManager.RefreshSessions();

                    var sessions = device.SessionManager.GetSessions();
                    // A null session list returns false and leaves the current applications
                    // untouched.
                    if (sessions == null)
                    {
                        return false;
                    }

                    var dictionary = new DictionaryNoCase<IAudioSession>();
                    foreach (var session in sessions)
                    {
                        try
                        {
                            // Skip expired sessions
                            if (session.State == AudioSessionState.AudioSessionStateExpired)
                            {
                                SafeDisposeSession(session);
                                continue;
                            }

                            // Make sure the session belongs to this device
                            if (!BelongsToEndpoint(session, deviceId))
                            {
                                SafeDisposeSession(session);
                                continue;
                            }

                            var instanceIdentifier = session.InstanceIdentifier;

                            // In case of sessions that get re-created (expired) we might have duplicates
                            if (dictionary.ContainsKey(instanceIdentifier))
                            {
                                SafeDisposeSession(session);
                                continue;
                            }

                            // Only sessions that passed every check reach the dictionary.
                            dictionary[instanceIdentifier] = session;
                        }
                        catch (Exception ex)
                        {
                            // A session that throws is disposed and skipped, so one bad session
                            // does not abort the rebuild.
                            SafeDisposeSession(session);

                            Tracer.Error(ex);
                        }
                    }

                    // Add the new ones
                    var notify = false;
                    // AddApplication returns true only when the wrapper actually entered the map.
                    foreach (var keyValue in dictionary)
                    {
                        if (this._applications.ContainsKey(keyValue.Key))
                        {
                            SafeDisposeSession(keyValue.Value);
                            continue;
                        }

                        if (this.AddApplication(keyValue.Key, keyValue.Value))
                        {
                            notify = true;
                        }
                    }

                    // Remove the ones that expired
                    var keysToRemove = new List<String>();
                    // Keys are collected first so the map is not changed while it is enumerated.
                    foreach (var keyValue in this._applications)
                    {
                        if (!dictionary.ContainsKey(keyValue.Key))
                        {
                            keysToRemove.Add(keyValue.Key);
                        }
                    }

                    foreach (var key in keysToRemove)
                    {
                        // The |= keeps notify true once any removal succeeded.
                        notify |= this.RemoveApplication(key);
                    }

                    return notify;
                }

                return false;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// A session instance identifier starts with the id of the endpoint it plays on.
        /// </summary>
        private static Boolean BelongsToEndpoint(IAudioSession session, String deviceId)
            => !String.IsNullOrEmpty(deviceId) && session.InstanceIdentifier?.StartsWith(deviceId, StringComparison.OrdinalIgnoreCase) == true;

        /// <summary>
        /// Dispose failures are logged and swallowed so the caller's loop keeps going.
        /// </summary>
        private static void SafeDisposeSession(IAudioSession session)
        {
            try
            {
                session.Dispose();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Could not dispose session");
            }
        }

        /// <summary>
        /// On a failed TryAdd the new wrapper is closed and false returned. Handlers are attached
        /// only once the wrapper is in the map.
        /// </summary>
        private Boolean AddApplication(String id, IAudioSession session)
        {
            var volumeMixerApplication = new VolumeMixerApplication(session);
            if (!this._applications.TryAdd(id, volumeMixerApplication))
            {
                volumeMixerApplication.Close();
                return false;
            }

            volumeMixerApplication.StateChanged += this.OnApplicationStateChanged;
            volumeMixerApplication.DetailsChanged += this.OnApplicationPropertiesChanged;
            volumeMixerApplication.Disconnected += this.OnApplicationDisconnected;
            volumeMixerApplication.VolumeChanged += this.OnApplicationVolumeChanged;

            return true;
        }

        /// <summary>
        /// Handlers are detached before Dispose so a disposing wrapper raises nothing into this
        /// list. Returns false when the identifier is unknown.
        /// </summary>
        private Boolean RemoveApplication(String id)
        {
            if (!this._applications.TryGetValue(id, out var volumeMixerApplication))
            {
                return false;
            }

            volumeMixerApplication.StateChanged -= this.OnApplicationStateChanged;
            volumeMixerApplication.DetailsChanged -= this.OnApplicationPropertiesChanged;
            volumeMixerApplication.Disconnected -= this.OnApplicationDisconnected;
            volumeMixerApplication.VolumeChanged -= this.OnApplicationVolumeChanged;

            this._applications.TryRemove(id, out _);
            volumeMixerApplication.Dispose();

            return true;
        }

        /// <summary>
        /// All three session events only schedule the debounced rebuild, never rebuild inline.
        /// </summary>
        private void OnSessionCreated(Object sender, EventArgs e) => this.Update(true);

        private void OnApplicationStateChanged(Object sender, VolumeMixerItemEventArgs e) => this.Update(true);

        private void OnApplicationDisconnected(Object sender, VolumeMixerItemEventArgs e) => this.Update(true);

        /// <summary>
        /// Forwards the application's own event args, with this list as sender.
        /// </summary>
        private void OnApplicationPropertiesChanged(Object sender, VolumeMixerItemEventArgs e)
        {
            if (this._propertiesChanged == null)
            {
                return;
            }

            Helpers.BeginInvoke(this._propertiesChanged, this, e);
        }

        private void OnApplicationVolumeChanged(Object sender, VolumeMixerItemEventArgs e)
        {
            if (this._volumeChanged == null)
            {
                return;
            }

            Helpers.BeginInvoke(this._volumeChanged, this, e);
        }

        /// <summary>
        /// Repeated calls return early. On the finalizer path (disposing false) only the flag is
        /// set and no managed object is touched.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (this._isDisposed)
            {
                return;
            }

            if (disposing)
            {
                this.Close();

                this._updateTimer.Dispose();
            }

            this._isDisposed = true;
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~VolumeMixerApplications() => this.Dispose(false);
    }
}
