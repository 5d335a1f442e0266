/*
 * Immutable snapshot of a mixer item's id, name, icon, volume and mute, built at the moment an
 * event is raised, so handlers see the values of that moment.
 */
using System;

namespace Zalbevan.DefaultWinPlugin
{
    public class VolumeMixerItemEventArgs : EventArgs
    {
        public String Id { get; private set; }

        public String DisplayName { get; private set; }

        public byte[] Icon { get; private set; }

        public Int32 Volume { get; private set; }

        public Boolean Mute { get; private set; }

        public VolumeMixerItemEventArgs(String id, String displayName, byte[] icon, Int32 volume, Boolean mute)
        {
            this.Id = id;
            this.DisplayName = displayName;
            this.Icon = icon;
            this.Volume = volume;
            this.Mute = mute;
        }
    }
}
