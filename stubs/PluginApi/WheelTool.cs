/*
 * Stand-in for the host SDK's wheel tools on the touch-wheel devices: touch and encoder events,
 * and drawing through a BitmapBuilder. DrawDelayed asks the tool for its image again and prints
 * what it drew on one "[host] ..." line. The members marked host side are how the host drives it.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    public enum DeviceTouchEventType
    {
        Tap,
        LongTap,
    }

    public class DeviceTouchEvent
    {
        public DeviceTouchEvent(DeviceTouchEventType eventType, Boolean fnPressed)
        {
            this.EventType = eventType;
            this.FnPressed = fnPressed;
        }

        public DeviceTouchEventType EventType { get; }

        public Boolean FnPressed { get; }
    }

    public static class DeviceTouchEventExtensions
    {
        public static Boolean IsFnPressed(this DeviceTouchEvent touchEvent) => touchEvent.FnPressed;
    }

    public class DeviceEncoderEvent
    {
        public DeviceEncoderEvent(Int32 clicks) => this.Clicks = clicks;

        public Int32 Clicks { get; }
    }

    public abstract class WheelTool : PluginDynamicAction
    {
        public const Int32 ImageWidth = 100;
        public const Int32 ImageHeight = 100;

        protected WheelTool(String displayName, String name)
        {
            this.DisplayName = displayName;
            this.Name = name;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual BitmapImage CreateImage() => null;

        protected virtual void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
        }

        protected virtual void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
        }

        protected BitmapBuilder CreateBitmapBuilder() => new BitmapBuilder(ImageWidth, ImageHeight);

        protected void DrawDelayed() => HostOutput.Print($"{this.DisplayName} drawn: {this.CreateImage()}");

        // Host side: the tool is started when loaded and stopped when unloaded.
        public override Boolean Load()
        {
            this.OnStart();
            return true;
        }

        public override Boolean Unload()
        {
            this.OnStop();
            return true;
        }

        public void Touch(DeviceTouchEventType eventType, Boolean fnPressed) => this.OnTouchEvent(new DeviceTouchEvent(eventType, fnPressed));

        public void Turn(Int32 clicks) => this.OnEncoderEvent(new DeviceEncoderEvent(clicks));

        public BitmapImage Draw() => this.CreateImage();
    }
}
