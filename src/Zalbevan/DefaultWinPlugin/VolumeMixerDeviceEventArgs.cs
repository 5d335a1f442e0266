/*
 * Event data for a default-device change: the new device id, which is null when the default was
 * released with no replacement, and whether the flow is input.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;

    public class VolumeMixerDeviceEventArgs : EventArgs
    {
        private readonly String _id;
        private readonly Boolean _isInputDevice;

        public String Id => this._id;

        public Boolean IsInputDevice => this._isInputDevice;

        public VolumeMixerDeviceEventArgs(String id, Boolean isInputDevice)
        {
            this._id = id;
            this._isInputDevice = isInputDevice;
        }
    }
}
