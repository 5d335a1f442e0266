/*
 * The numbers VolumeMixerItem reads by index: 0 is the factor between the 0..1 scalar volume and
 * the 0..100 item volume, 3 is the cap of the item volume. No other index is used.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    internal static class EmbeddedNumbers
    {
        public static Single GetSingle(Int32 index) => index switch
        {
            0 => 100f,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };

        public static Int32 GetInt32(Int32 index) => index switch
        {
            3 => 100,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };
    }
}
