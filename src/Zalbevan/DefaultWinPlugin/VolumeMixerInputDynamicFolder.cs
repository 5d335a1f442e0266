/*
 * Binds the shared volume folder to the microphone side by passing true.
 */
namespace Zalbevan.DefaultWinPlugin
{
    public class VolumeMixerInputDynamicFolder : VolumeMixerBaseDynamicFolder
    {
        public VolumeMixerInputDynamicFolder()
            : base(true)
        {
        }
    }
}
