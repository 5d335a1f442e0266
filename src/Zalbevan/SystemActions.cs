/*
 * Maps the lock-system command parameter to the Win32 LockWorkStation call. It also lazily builds
 * the one-entry list of command parameters this class exposes.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public partial class SystemActions
    {
        public const String SystemLockActionParameter = "system_lock";

        /// <summary>
        /// Built on the first GetCommandParameters call and reused afterwards, so every call
        /// returns the same array instance.
        /// </summary>
        private PluginActionParameter[] _commandParameters;

        [DllImport("user32.dll")]
        private static extern Boolean LockWorkStation();

        public void RunCommand(String actionParameter)
        {
            // Any parameter other than SystemLockActionParameter does nothing except log a
            // warning.
            if (actionParameter == SystemActions.SystemLockActionParameter)
            {
                LockWorkStation();
                return;
            }

            Tracer.Warning($"SystemActions.RunCommand - unknown command: \"{actionParameter}\".");
        }

        public PluginActionParameter[] GetCommandParameters()
        {
            if (this._commandParameters == null)
            {
                var commandParameters = new List<PluginActionParameter>();

                // The lock entry is placed in PluginActions.CommandsGroup.
                commandParameters.Add(new PluginActionParameter(SystemActions.SystemLockActionParameter, "Lock system", PluginActions.CommandsGroup));

                this._commandParameters = commandParameters.ToArray();
            }

            return this._commandParameters;
        }
    }
}
