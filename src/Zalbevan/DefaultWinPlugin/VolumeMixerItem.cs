/*
 * Abstract base for one mixer entry that holds its name, icon, integer volume and mute flag. It
 * turns caller requests into calls on the abstract SetVolumeInternal and SetMuteInternal. Derived
 * classes report the real state back through UpdateVolumeAndMute and UpdateDisplayNameAndIcon.
 * These store the new values and raise VolumeChanged or DetailsChanged only when something
 * differs. Every public and protected helper catches its exceptions, logs them through Tracer and
 * returns false instead of throwing. Volume is an integer capped at MaxVolume, converted to and
 * from the underlying float by VolumeItemScale.
 */
using System;

namespace Zalbevan.DefaultWinPlugin
{
    public abstract class VolumeMixerItem : IDisposable
    {
        public string Id { get; protected set; }

        public string DisplayName { get; protected set; }

        public byte[] Icon { get; protected set; }

        public int Volume { get; protected set; }

        public bool Mute { get; protected set; }

        /// <summary>
        /// Handed to Helpers.BeginInvoke when the display name or icon changes and the update asked
        /// for an event.
        /// </summary>
        internal event EventHandler<VolumeMixerItemEventArgs> DetailsChanged;

        /// <summary>
        /// Handed to Helpers.BeginInvoke when volume or mute changes and the update asked for an
        /// event; one event covers both fields.
        /// </summary>
        internal event EventHandler<VolumeMixerItemEventArgs> VolumeChanged;

        protected VolumeMixerItem() { }

        /// <summary>
        /// Factor between the integer Volume and the float used by the derived class: outgoing
        /// values are divided by it, incoming ones multiplied and rounded.
        /// </summary>
        private static Single VolumeItemScale => EmbeddedNumbers.GetSingle(0);

        private static Int32 MaxVolume => EmbeddedNumbers.GetInt32(3);

        /// <summary>
        /// The Volume property is not stored here; it changes only when the derived class reports
        /// back through UpdateVolumeAndMute. Int32 divided by Single is float division, so no
        /// fraction is lost, and the argument is not range-checked.
        /// </summary>
        public bool SetVolume(Int32 volume)
        {
            try
            {
                this.SetVolumeInternal(volume / VolumeItemScale);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"SetVolume({this.Id}) failed.");
            }
            return false;
        }

        public bool ChangeVolume(Int32 delta)
        {
            try
            {
                // A muted item is unmuted first, so even a delta of 0 unmutes it.
                if (this.Mute)
                {
                    this.SetMuteInternal(false);
                }

                // The target is the cached Volume plus delta, passed to Helpers.MinMax with the
                // bounds 0 and MaxVolume.
                var volume = Helpers.MinMax(this.Volume + delta, 0, MaxVolume);

                // SetVolumeInternal is skipped when the target equals the cached Volume, and the
                // call still returns true.
                if (volume != this.Volume)
                {
                    this.SetVolumeInternal(volume / VolumeItemScale);
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"ChangeVolume({this.Id}) failed.");
            }
            return false;
        }

        public bool SetMute(Boolean mute)
        {
            try
            {
                this.SetMuteInternal(mute);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"SetMute({this.Id}) failed.");
            }
            return false;
        }

        public bool ToggleMute()
        {
            try
            {
                // Inverts the cached Mute, which only changes through UpdateVolumeAndMute.
                this.SetMuteInternal(this.Mute == false);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"ToggleMute({this.Id}) failed.");
            }
            return false;
        }

        protected bool UpdateDisplayNameAndIcon(String displayName, byte[] icon, Boolean raiseEvent)
        {
            try
            {
                var changed = this.DisplayName != displayName;
                // Icon arrays are compared by reference, so a new array with identical bytes still
                // counts as a change.
                changed |= this.Icon != icon;

                if (changed)
                {
                    this.DisplayName = displayName;
                    this.Icon = icon;

                    // The handler is copied to a local before the null check, so an unsubscribe
                    // between the check and the call cannot leave it null.
                    var handler = this.DetailsChanged;
                    // The new name and icon are stored even when raiseEvent is false; only the
                    // notification is suppressed.
                    if (raiseEvent && handler != null)
                    {
                        Helpers.BeginInvoke(handler, this, new VolumeMixerItemEventArgs(this.Id, this.DisplayName, this.Icon, this.Volume, this.Mute));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"UpdateDisplayNameAndIcon({this.Id}) failed.");
            }
            return false;
        }

        protected bool UpdateVolumeAndMute(float volume, Boolean mute, Boolean raiseEvent)
        {
            try
            {
                // Scales the float and rounds it with Math.Round's default to-even rule, so 42.5
                // becomes 42 and 43.5 becomes 44. The result is then capped at MaxVolume, and no
                // lower bound is applied.
                var newVolume = Math.Min(Convert.ToInt32(Math.Round(volume * VolumeItemScale)), MaxVolume);

                var hasVolumeChanged = this.Volume != newVolume;
                var hasMuteChanged = this.Mute != mute;

                if (hasVolumeChanged)
                {
                    this.Volume = newVolume;
                }
                if (hasMuteChanged)
                {
                    this.Mute = mute;
                }

                var hasChanged = hasVolumeChanged || hasMuteChanged;

                var handler = this.VolumeChanged;
                // The event args are built after both fields are stored, so they carry the new
                // volume and mute together.
                if (raiseEvent  &&  hasChanged  &&  handler != null)
                {
                    Helpers.BeginInvoke(handler, this, new VolumeMixerItemEventArgs(this.Id, this.DisplayName, this.Icon, this.Volume, this.Mute));
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"UpdateVolumeAndMute({this.Id}) failed.");
            }
            return false;
        }

        /// <summary>
        /// Returns null for a null or empty path, when extraction throws, or when it yields no
        /// icon. The extracted icon is disposed once ToArray has run.
        /// </summary>
        protected byte[] GetIconFromPath(String iconPath)
        {
            try
            {
                if (String.IsNullOrEmpty(iconPath) == false)
                {
                    using var icon = ResourceFile.ExtractIcon(iconPath, true);
                    return icon?.ToArray();
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"GetIconFromPath({iconPath}) failed.");
            }
            return null;
        }

        /// <summary>
        /// Close runs at most once, whether from Dispose or from the finalizer. If it throws, the
        /// exception is logged and the item is still marked disposed.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (this.disposed == false)
            {
                try
                {
                    this.Close();
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Unhandled exception");
                }
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            // Keeps the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~VolumeMixerItem()
        {
            this.Dispose(disposing: false);
        }

        public abstract void Close();

        /// <summary>
        /// Receives the integer volume already divided by VolumeItemScale.
        /// </summary>
        protected abstract void SetVolumeInternal(float volume);

        protected abstract void SetMuteInternal(Boolean mute);

        Boolean disposed = false;
    }
}
