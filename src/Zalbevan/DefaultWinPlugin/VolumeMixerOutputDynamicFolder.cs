/*
 * Binds the shared volume folder to the speaker side by passing false.
 */
namespace Zalbevan.DefaultWinPlugin
{
    public class VolumeMixerOutputDynamicFolder : VolumeMixerBaseDynamicFolder
    {
        public VolumeMixerOutputDynamicFolder()
            : base(false)
        {
        }
    }
}
