/*
 * Wraps one audio session as a mixer item, keeping its name, icon, volume and mute in step with
 * the session and passing volume and mute changes back to it. The constructor reads the initial
 * values without forcing notification, then registers itself as the session's listener. From then
 * on, session callbacks reread the session and force notification. Close unregisters the listener,
 * disposes the session and clears the reference, which makes every later refresh a no-op.
 * Disconnection closes the item before raising the Disconnected event.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    using Zalbevan.DefaultWinPlugin.Audio;

    public class VolumeMixerApplication : VolumeMixerItem, IAudioSessionListener
    {
        /// <summary>
        /// Becomes null after Close. The refresh methods check for this, and Close returns early
        /// when it is already null, so calling it more than once does nothing.
        /// </summary>
        public IAudioSession Session { get; private set; }

        public int ProcessId { get; }

        public bool IsSystemSounds { get; }

        public event EventHandler<VolumeMixerItemEventArgs> StateChanged;

        public event EventHandler<VolumeMixerItemEventArgs> Disconnected;

        /// <summary>
        /// Events are registered only after the initial reads, so no callback can arrive while Id,
        /// ProcessId and the cached values are still unset.
        /// </summary>
        public VolumeMixerApplication(IAudioSession session)
        {
            this.Id = session.InstanceIdentifier;
            this.Session = session;
            this.ProcessId = session.ProcessId;
            this.IsSystemSounds = session.IsSystemSounds;
            this.UpdateDisplayNameAndIcon(false);
            this.UpdateVolumeAndMute(false);
            this.Session.RegisterEvents(this);
        }

        public override void Close()
        {
            if (this.Session is not IAudioSession session)
            {
                return;
            }

            // Unregistering and disposing sit in separate try blocks, so a failure in the first is
            // logged and still lets the session be disposed and the reference cleared.
            try
            {
                session.UnregisterEvents(this);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "VolumeMixerApplication.Close() - Error: ");
            }

            try
            {
                session.Dispose();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "VolumeMixerApplication.Close() - Error disposing session: ");
            }

            this.Session = null;
        }

        protected override void SetVolumeInternal(Single volume) => this.Session.Volume = volume;

        protected override void SetMuteInternal(Boolean mute) => this.Session.Mute = mute;

        /// <summary>
        /// Returns false when there is no session or when reading fails. Failures are logged rather
        /// than thrown, because the callbacks calling this method cannot handle exceptions.
        /// </summary>
        private Boolean UpdateDisplayNameAndIcon(Boolean forceNotify)
        {
            try
            {
                if (this.Session == null)
                {
                    return false;
                }

                var displayName = this.Session.DisplayName;
                // A resource reference held in the session name is replaced by the string it
                // resolves to. If it does not resolve, the raw value is kept.
                if (!String.IsNullOrEmpty(displayName) && ResourceFile.TryExtractString(displayName, out var nameFromResource))
                {
                    displayName = nameFromResource;
                }

                if (String.IsNullOrEmpty(displayName))
                {
                    try
                    {
                        // Errors while reading the window title are swallowed, so the lookup can
                        // still fall back to the native application.
                        if (Win32ProcessSnapshot.Instance.TryGetProcess(this.ProcessId, out var process))
                        {
                            var windowTitle = process?.GetMainWindowTitle();
                            if (!StringExtensions.IsNullOrEmpty(windowTitle))
                            {
                                displayName = windowTitle;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                NativeApplication win32app = null;
                if (String.IsNullOrEmpty(displayName))
                {
                    win32app = WindowsApplications.GetNativeApplication(this.ProcessId);
                    // After this line the name is empty only when the native application reports
                    // an empty name. With no native application and process id 4242, the name
                    // becomes "4242".
                    displayName = win32app?.DisplayName ?? this.ProcessId.ToString();
                }

                if (String.IsNullOrEmpty(displayName))
                {
                    displayName = "Unknown";
                }

                // The native application is looked up again only when the name lookup above did
                // not already fetch it.
                var icon = GetIconFromPath(this.Session.IconPath);
                if (icon == null)
                {
                    icon = (win32app ?? WindowsApplications.GetNativeApplication(this.ProcessId))?.Icon;
                }

                this.UpdateDisplayNameAndIcon(displayName, icon, forceNotify);

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "VolumeMixerApplication.UpdateData() - Failed to get display name and icon for pid " + this.Id + ": ");

                return false;
            }
        }

        /// <summary>
        /// Always rereads both values from the session, so callers need not pass them in.
        /// </summary>
        private Boolean UpdateVolumeAndMute(Boolean forceNotify)
        {
            try
            {
                if (this.Session == null)
                {
                    return false;
                }

                this.UpdateVolumeAndMute(this.Session.Volume, this.Session.Mute, forceNotify);
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Tracer.Error(ex, $"VolumeMixerApplication.HandleConnectionIssue() - Error: 0x{(UInt32)ex.ErrorCode:x}, for pid {this.Id}: ");

                // Only the audio device invalidated code (AUDCLNT_E_DEVICE_INVALIDATED) closes the
                // item. Every other failure is logged and the session is kept.
                if ((UInt32)ex.ErrorCode == 0x88890004)
                {
                    this.Close();
                }

                return false;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "VolumeMixerApplication.UpdateVolumeAndMute() - Failed to get volume and mute for pid " + this.Id + ": ");

                return false;
            }
        }

        /// <summary>
        /// Ignores the values passed in and rereads the session through UpdateVolumeAndMute,
        /// forcing notification.
        /// </summary>
        public void OnVolumeChanged(Single volume, Boolean mute) => this.UpdateVolumeAndMute(true);

        public void OnDisplayNameChanged(String displayName) => this.UpdateDisplayNameAndIcon(true);

        public void OnIconPathChanged(String iconPath) => this.UpdateDisplayNameAndIcon(true);

        /// <summary>
        /// The event carries the item's cached values, because the new state itself is only written
        /// to the trace.
        /// </summary>
        public void OnStateChanged(AudioSessionState state)
        {
            Tracer.Verbose($"VolumeMixerApplication.OnStateChanged() - state: {state}, pid: {this.Id}");

            if (this.StateChanged != null)
            {
                Helpers.BeginInvoke(this.StateChanged, this, new VolumeMixerItemEventArgs(this.Id, this.DisplayName, this.Icon, this.Volume, this.Mute));
            }
        }

        public void OnDisconnected(AudioSessionDisconnectCause cause)
        {
            Tracer.Trace($"VolumeMixerApplication.OnDisconnected() - cause: {cause}, pid: {this.Id}");

            // Closing comes first, so the event arguments hold the last cached values while the
            // session reference is already null.
            this.Close();

            if (this.Disconnected != null)
            {
                Helpers.BeginInvoke(this.Disconnected, this, new VolumeMixerItemEventArgs(this.Id, this.DisplayName, this.Icon, this.Volume, this.Mute));
            }
        }
    }
}
