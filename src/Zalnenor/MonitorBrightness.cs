/*
 * Sets and nudges built-in display brightness through WMI queries in the root\WMI namespace.
 * SetBrightness writes one fixed level to every active monitor instance. ChangeBrightness reads
 * each active instance's current level through GetBrightness, adds a delta, clamps the result to
 * 0–100 and writes it back. GetBrightness runs its own fresh query and matches on instance name,
 * returning -1 when nothing matches; ChangeBrightness treats that as a signal to skip the
 * instance.
 */
namespace Zalnenor
{
    using System;
    using System.Management;

    public static class MonitorBrightness
    {
        public static void SetBrightness(Int32 brightness)
        {
            var scope = new ManagementScope("root\\WMI");

            var query = new ObjectQuery("SELECT * FROM WmiMonitorBrightnessMethods");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var objectCollection = searcher.Get())
                {
                    foreach (ManagementObject managementObject in objectCollection)
                    {
                        // Only instances whose Active property is true are written; the rest are
                        // passed over.
                        if (!(Boolean)managementObject["Active"])
                        {
                            continue;
                        }

                        // WmiSetBrightness takes a timeout and then the target level, so
                        // UInt32.MaxValue goes in the timeout slot and the caller's value is the
                        // level.
                        managementObject.InvokeMethod("WmiSetBrightness", new Object[] { UInt32.MaxValue, brightness });
                    }
                }
            }
        }

        public static void ChangeBrightness(Int32 brightnessDelta)
        {
            var brightness = 0;

            var scope = new ManagementScope("root\\WMI");

            var query = new ObjectQuery("SELECT * FROM WmiMonitorBrightnessMethods");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var objectCollection = searcher.Get())
                {
                    foreach (ManagementObject managementObject in objectCollection)
                    {
                        if (!(Boolean)managementObject["Active"])
                        {
                            continue;
                        }

                        // The current level comes from a second, separate query in GetBrightness,
                        // matched on this instance's name.
                        brightness = GetBrightness(managementObject["InstanceName"] as String);

                        if (brightness < 0)
                        {
                            continue;
                        }

                        // Worked example: a level of 95 with delta +10 gives 105, which is clamped
                        // to 100; a level of 20 with delta -30 gives -10, which is raised to 0.
                        brightness += brightnessDelta;
                        brightness = Math.Min(brightness, 100);
                        brightness = Math.Max(brightness, 0);

                        managementObject.InvokeMethod("WmiSetBrightness", new Object[] { UInt32.MaxValue, brightness });
                    }
                }
            }
        }

        /// <summary>
        /// Scans every instance without checking Active and returns CurrentBrightness of the first
        /// whose InstanceName matches ignoring case. A null instanceName throws at the Equals call.
        /// </summary>
        public static Int32 GetBrightness(String instanceName)
        {
            var scope = new ManagementScope("root\\WMI");

            var query = new ObjectQuery("SELECT * FROM WmiMonitorBrightness");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var objectCollection = searcher.Get())
                {
                    foreach (var managementObject in objectCollection)
                    {
                        if (!instanceName.Equals(managementObject["InstanceName"] as String, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // CurrentBrightness is unboxed as a Byte and then widened to Int32, so the
                        // result is never negative here.
                        return (Byte)managementObject["CurrentBrightness"];
                    }
                }
            }

            // -1 means no instance matched, so callers must check the sign before using the
            // result.
            return -1;
        }
    }
}
