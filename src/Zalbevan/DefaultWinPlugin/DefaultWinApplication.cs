/*
 * Declares the plugin's client application type, with both name lookups overridden to return empty
 * strings.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    public class DefaultWinApplication : ClientApplication
    {
        protected override String GetProcessName() => "";

        protected override String GetBundleName() => "";
    }
}
