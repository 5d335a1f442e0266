/*
 * Keeps the system's current default input and output endpoints for the Multimedia role and raises
 * DefaultDeviceChanged when either is replaced. Open creates the enumerator, loads both defaults
 * silently, then subscribes to the notifier. Notifications are handed to the thread pool, which
 * re-reads the changed flow with a forced update. Refresh re-reads both flows and reports only id
 * changes. Every read and swap of the endpoint slots happens under one lock, while the event is
 * raised and the replaced endpoint disposed after the lock is released.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.Threading.Tasks;

    using Zalbevan.DefaultWinPlugin.Audio;

    public partial class VolumeMixerDevices : IDisposable
    {
        public event EventHandler<VolumeMixerDeviceEventArgs> DefaultDeviceChanged;

        private readonly object _lock = new Object();

        private readonly IAudioEndpointEnumeratorFactory _enumeratorFactory;

        /// <summary>
        /// Owns the endpoints it holds: an entry is disposed when it is replaced or cleared, and on
        /// Close.
        /// </summary>
        private readonly IAudioEndpoint[] _endpoints = new IAudioEndpoint[2];
        private IAudioEndpointEnumerator _enumerator;
        private IAudioEndpointNotifier _notifier;

        private Boolean _disposed;


        public VolumeMixerDevices()
            : this(new Zalbevan.DefaultWinPlugin.Audio.Interop.NAudioEndpointEnumeratorFactory())
        { }

        /// <summary>
        /// The factory is used only by Open, which creates a fresh enumerator from it.
        /// </summary>
        public VolumeMixerDevices(IAudioEndpointEnumeratorFactory enumeratorFactory)
        {
            this._enumeratorFactory = enumeratorFactory;
        }

        public void Open()
        {
            lock (this._lock)
            {
                this._enumerator = this._enumeratorFactory.Create();
                // Raise is false so no events fire during the initial load. The notifier is
                // subscribed only after both slots are filled.
                this.UpdateDefaultInputDevice(false, false);
                this.UpdateDefaultOutputDevice(false, false);
                this._notifier = this._enumerator.CreateNotifier();
                this._notifier.DefaultEndpointChanged += this.OnDefaultEndpointChanged;
            }
        }

        public void Close()
        {
            lock (this._lock)
            {
                // The notifier goes first so no new change notifications start while the slots and
                // enumerator are torn down. A handler task already queued takes the lock
                // afterwards, finds the enumerator null and returns false.
                if (this._notifier != null)
                {
                    try
                    {
                        this._notifier.DefaultEndpointChanged -= this.OnDefaultEndpointChanged;
                        this._notifier.Dispose();
                    }
                    catch (Exception e)
                    {
                        Tracer.Error(e, $"'{nameof(VolumeMixerDevices)}.{nameof(this.Close)}' failed when disposing the audio endpoint notifier");
                    }

                    this._notifier = null;
                }

                for (var flow = 0; flow < this._endpoints.Length; flow++)
                {
                    SafeDisposeEndpoint(this._endpoints[flow]);
                    this._endpoints[flow] = null;
                }

                if (this._enumerator != null)
                {
                    try
                    {
                        this._enumerator.Dispose();
                    }
                    catch (Exception e)
                    {
                        Tracer.Error(e, $"'{nameof(VolumeMixerDevices)}.{nameof(this.Close)}' failed when disposing the audio endpoint enumerator");
                    }

                    this._enumerator = null;
                }
            }
        }

        /// <summary>
        /// The lock is taken once per flow, not across both flows. With forceUpdate false, a flow
        /// whose default id matches the stored one returns false and raises nothing, so the result
        /// is true only when at least one flow's id differs.
        /// </summary>
        public Boolean Refresh()
        {
            // Get input/record device
            var inputDeviceChanged = this.UpdateDefaultInputDevice(true, false);

            // Get output/render device
            var outputDeviceChanged = this.UpdateDefaultOutputDevice(true, false);

            return inputDeviceChanged || outputDeviceChanged;
        }

        /// <summary>
        /// The endpoint held for the flow; it stays owned by this object.
        /// </summary>
        public IAudioEndpoint GetDefaultDevice(Boolean inputDevice)
        {
            lock (this._lock)
            {
                return this._endpoints[inputDevice ? 0 : 1];
            }
        }

        private Boolean UpdateDefaultInputDevice(Boolean raise, Boolean forceUpdate)
        {
            return this.UpdateDefaultDevice(true, raise, forceUpdate);
        }

        private Boolean UpdateDefaultOutputDevice(Boolean raise, Boolean forceUpdate)
        {
            return this.UpdateDefaultDevice(false, raise, forceUpdate);
        }

        /// <summary>
        /// Returns true only when a slot was replaced or cleared, which is also the only case that
        /// raises the event. Example: with forceUpdate true, no default input found and slot 0
        /// holding an endpoint, slot 0 is cleared, the event carries a null id with IsInputDevice
        /// true, and the old endpoint is disposed.
        /// </summary>
        private Boolean UpdateDefaultDevice(Boolean inputDevice, Boolean raise, Boolean forceUpdate)
        {
            // Index into the endpoint collection, 0 for input and 1 for output
            var index = inputDevice ? 0 : 1;

            // The id of the new default device
            String newDefaultDeviceId = null;

            // The previous device
            IAudioEndpoint oldDefaultDevice = null;

            // Use a lock to synchronize any concurrent access
            lock (this._lock)
            {
                var enumerator = this._enumerator;
                if (enumerator != null)
                {
                    var newDefaultDevice = default(IAudioEndpoint);
                    try
                    {
                        var dataFlow = inputDevice ? AudioDataFlow.Input : AudioDataFlow.Render;
                        if (enumerator.TryGetDefaultEndpoint(dataFlow, AudioDeviceRole.Multimedia, out newDefaultDevice))
                        {
                            // Check if the new default device is the same as the previous one
                            if (!forceUpdate && GetDefaultDevice(inputDevice).IsSameAs(newDefaultDevice))
                            {
                                // The duplicate that was just fetched is disposed; the stored
                                // endpoint stays in place.
                                SafeDisposeEndpoint(newDefaultDevice);
                                return false;
                            }

                            newDefaultDeviceId = newDefaultDevice.Id;

                            // Store the previous device to be cleaned up afterwards
                            oldDefaultDevice = this._endpoints[index];

                            // Make the new device the default one
                            this._endpoints[index] = newDefaultDevice;
                            // Cleared so the catch block cannot dispose the endpoint now owned by
                            // the slot.
                            newDefaultDevice = null;
                        }
                        else
                        {
                            Tracer.Trace($"'{nameof(VolumeMixerDevices)}.{nameof(this.UpdateDefaultOutputDevice)}' TryGetDefaultEndpoint()::{dataFlow} failed, unable to update the endpoint");

                            // Only a forced update releases an existing endpoint
                            if (!forceUpdate || this._endpoints[index] == null)
                            {
                                return false;
                            }

                            oldDefaultDevice = this._endpoints[index];
                            this._endpoints[index] = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Error(e, $"'{nameof(this.UpdateDefaultOutputDevice)}({inputDevice})' failed while trying to retrieve the device");
                        // Only an endpoint that was fetched but not yet stored is disposed here;
                        // the slot is left unchanged.
                        SafeDisposeEndpoint(newDefaultDevice);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Runs outside the lock, so handlers execute without it held. A handler exception is
            // logged and does not stop the old endpoint from being disposed.
            if (raise)
            {
                try
                {
                    this.DefaultDeviceChanged?.Invoke(this, new VolumeMixerDeviceEventArgs(newDefaultDeviceId, inputDevice));
                }
                catch (Exception e)
                {
                    Tracer.Error(e, $"'{nameof(this.UpdateDefaultOutputDevice)}({inputDevice})' DefaultDeviceChanged event invoke failed");
                }
            }

            // The replaced endpoint is released only after listeners have been notified.
            SafeDisposeEndpoint(oldDefaultDevice);
            return true;
        }

        private static void SafeDisposeEndpoint(IAudioEndpoint endpoint)
        {
            if (endpoint == null)
            {
                return;
            }

            try
            {
                endpoint.Dispose();
            }
            catch (Exception e)
            {
                Tracer.Error(e, $"'{nameof(VolumeMixerDevices)}.{nameof(SafeDisposeEndpoint)}' failed");
            }
        }

        private void OnDefaultEndpointChanged(Object sender, AudioDefaultEndpointChangedEventArgs data)
        {
            Tracer.Trace($"'{nameof(VolumeMixerDevices)}.{nameof(this.OnDefaultEndpointChanged)}({data.Flow}, {data.Role})' EndpointId '{data.EndpointId}'");
            // The notification callback only queues the work and returns. The update runs on a
            // thread pool thread and serializes through the lock.
            Task.Run(() => this.HandleDefaultEndpointChanged(data.Flow, data.Role));
        }

        private void HandleDefaultEndpointChanged(AudioDataFlow flow, AudioDeviceRole role)
        {
            try
            {
                // Only Multimedia-role changes are handled, matching the role read in
                // UpdateDefaultDevice. forceUpdate is true so the endpoint is re-read and the
                // event raised even when the id is unchanged.
                if (flow == AudioDataFlow.Input && role == AudioDeviceRole.Multimedia)
                {
                    this.UpdateDefaultInputDevice(true, true);
                    Tracer.Trace($"'{nameof(VolumeMixerDevices)}.{nameof(this.HandleDefaultEndpointChanged)}' Default device updated");
                }
                else if (flow == AudioDataFlow.Render && role == AudioDeviceRole.Multimedia)
                {
                    this.UpdateDefaultOutputDevice(true, true);
                    Tracer.Trace($"'{nameof(VolumeMixerDevices)}.{nameof(this.HandleDefaultEndpointChanged)}' Default device updated");
                }
                else
                {
                    Tracer.Trace($"'{nameof(VolumeMixerDevices)}.{nameof(this.HandleDefaultEndpointChanged)}' Ignoring notification as we don't handle it here");
                }
            }
            catch (Exception e)
            {
                Tracer.Error(e, $"'{nameof(VolumeMixerDevices)}.{nameof(this.HandleDefaultEndpointChanged)}' failed");
            }
        }

        /// <summary>
        /// Close runs only on an explicit Dispose; from the finalizer the notifier, endpoints and
        /// enumerator are left alone. Repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.Close();
                }

                this._disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~VolumeMixerDevices()
        {
            this.Dispose(false);
        }
    }
}
