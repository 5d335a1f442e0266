/*
 * Binds the shared encoder page to the microphone side by passing true.
 */
namespace Zalbevan.DefaultWinPlugin
{
    public class VolumeMixerInputDynamicPage : VolumeMixerBaseDynamicPageBase
    {
        public VolumeMixerInputDynamicPage()
            : base(true)
        {
        }
    }
}
