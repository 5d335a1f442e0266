/*
 * Binds the shared encoder page to the speaker side by passing false.
 */
namespace Zalbevan.DefaultWinPlugin
{
    public class VolumeMixerOutputDynamicPage : VolumeMixerBaseDynamicPageBase
    {
        public VolumeMixerOutputDynamicPage()
            : base(false)
        {
        }
    }
}
