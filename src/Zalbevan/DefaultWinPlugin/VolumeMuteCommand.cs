/*
 * Provides a single button in the Audio group that toggles system mute through VolumeMixer on each
 * press and ignores its parameter.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    public class VolumeMuteCommand : PluginDynamicCommand
    {
        public VolumeMuteCommand() : base("Mute", "", "Audio", DeviceType.All)
        {
            this.Name = "Mute";
        }

        protected override void RunCommand(String actionParameter) => VolumeMixer.SystemVolumeToggleMute();
    }
}
