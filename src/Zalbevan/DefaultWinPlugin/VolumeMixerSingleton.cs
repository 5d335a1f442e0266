/*
 * Shares one VolumeMixer among callers using a reference count. The first GetInstance creates and
 * opens it, and later calls reuse it. The ReleaseInstance that brings the count back to zero
 * closes it and drops it. All count and instance changes happen under a single lock.
 */
using System;

namespace Zalbevan.DefaultWinPlugin
{
    public static class VolumeMixerSingleton
    {
        private static readonly Object syncRoot = new Object();
        private static VolumeMixer volumeMixer;
        private static Int32 refCounter = 0;

        public static VolumeMixer GetInstance(Plugin plugin)
        {
            lock (syncRoot)
            {
                if (refCounter == 0)
                {
                    Tracer.Trace("Creating VolumeMixer instance.");

                    volumeMixer = new VolumeMixer();
                    // If Open fails, null is returned and the count stays at 0, so the next call
                    // builds a fresh mixer.
                    if (volumeMixer.Open() == false)
                    {
                        return null;
                    }
                }
                ++refCounter;

                Tracer.Trace($"GetInstance - refCounter = {refCounter}");

                // Attach runs on every acquisition, not only the first; a null plugin passes null.
                volumeMixer.Attach(plugin?.NativeApi.GetNativeSystemEvents());
            }
            return volumeMixer;
        }

        public static VolumeMixer ReleaseInstance()
        {
            lock (syncRoot)
            {
                // Releases beyond the number of acquisitions are ignored, so the count never goes
                // negative.
                if (refCounter > 0)
                {
                    --refCounter;

                    Tracer.Trace($"ReleaseInstance - refCounter = {refCounter}");

                    if (refCounter == 0)
                    {
                        Tracer.Trace("Destroying VolumeMixer instance.");

                        volumeMixer.Close();
                        volumeMixer = null;
                    }
                }
            }
            // Always returns null.
            return null;
        }
    }
}
