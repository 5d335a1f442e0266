/*
 * Stand-in for the host SDK's plugin classes: Plugin and SystemPlugin with their registered actions
 * and info, the plugin package's icons (blank placeholders), ClientApplication, action parameters
 * and values, device types, and the bitmap types. BitmapBuilder is a renderer and is not rebuilt:
 * it records what was drawn as text.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum DeviceType
    {
        None,
        Zalbevan10,
        Zalbevan20,
        Zalbevan30,
        Zalbevan40,
        All,
    }

    public static class DeviceTypeExtensions
    {
        public static Boolean IsZalbevan20(this DeviceType deviceType) => deviceType == DeviceType.Zalbevan20;

        public static Boolean IsZalbevan30(this DeviceType deviceType) => deviceType == DeviceType.Zalbevan30;

        public static Boolean IsZalbevan40(this DeviceType deviceType) => deviceType == DeviceType.Zalbevan40;
    }

    public enum PluginImageSize
    {
        Width90,
    }

    public static class GenericActions
    {
        public const String DesktopSuperGroupName = "Desktop";
    }

    public static class PluginActions
    {
        public const String CommandsGroup = "Commands";
    }

    public class PluginActionParameter
    {
        public PluginActionParameter(String name, String displayName, String groupName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.GroupName = groupName;
        }

        public String Name { get; }

        public String DisplayName { get; }

        public String GroupName { get; }
    }

    public class PluginAdjustmentValue
    {
        public PluginAdjustmentValue(String displayName, String name, Int32 value, Double minValue, Double maxValue, Double defaultValue)
        {
            this.DisplayName = displayName;
            this.Value = value;
        }

        public String DisplayName { get; }

        public Int32 Value { get; }

        public override String ToString() => $"{this.DisplayName} ({this.Value})";
    }

    /// <summary>
    /// An image as the host holds it: its bytes, and a text saying what it shows.
    /// </summary>
    public class BitmapImage
    {
        public BitmapImage(Byte[] data, String description)
        {
            this.Data = data;
            this.Description = description;
        }

        public Byte[] Data { get; }

        public String Description { get; }

        public static BitmapImage FromArray(Byte[] data) => new BitmapImage(data ?? throw new ArgumentNullException(nameof(data)), $"image {data.Length} bytes");

        public override String ToString() => this.Description;
    }

    public class LibraryImage
    {
        public LibraryImage(String name) => this.Name = name;

        public String Name { get; }

        public override String ToString() => "library image " + this.Name;
    }

    public class BitmapColor
    {
        public static readonly BitmapColor White = new BitmapColor("White", 255);
        public static readonly BitmapColor Black = new BitmapColor("Black", 255);

        private BitmapColor(String name, Int32 alpha)
        {
            this.Name = name;
            this.Alpha = alpha;
        }

        public BitmapColor(BitmapColor color, Int32 alpha) : this(color.Name, Math.Min(alpha, 255)) { }

        public String Name { get; }

        public Int32 Alpha { get; }

        public override String ToString() => $"{this.Name}/{this.Alpha}";
    }

    public sealed class BitmapBuilder : IDisposable
    {
        private readonly List<String> drawn = new List<String>();

        public BitmapBuilder(Int32 width, Int32 height)
        {
            this.Width = width;
            this.Height = height;
        }

        public Int32 Width { get; }

        public Int32 Height { get; }

        public void Clear(BitmapColor color) => this.drawn.Add($"clear {color}");

        public void DrawImage(Byte[] image, Int32 x, Int32 y) => this.drawn.Add($"image {image?.Length ?? 0} bytes at {x},{y}");

        public void DrawText(String text, Int32 x, Int32 y, Int32 w, Int32 h, BitmapColor color, Int32 fontSize)
            => this.drawn.Add($"text \"{text}\" in {x},{y} {w}x{h} {color} size {fontSize}");

        public BitmapImage ToImage() => new BitmapImage(Array.Empty<Byte>(), String.Join("; ", this.drawn));

        public void Dispose() => this.drawn.Clear();
    }

    public class PluginInfo
    {
        public BitmapImage Icon16x16 { get; set; }

        public BitmapImage Icon32x32 { get; set; }

        public BitmapImage Icon48x48 { get; set; }

        public BitmapImage Icon256x256 { get; set; }

        public UInt32 BackgroundColor { get; set; }

        public UInt32 ForegroundColor { get; set; }

        public UInt32 TextColor { get; set; }
    }

    /// <summary>
    /// The host's own action icons: blank placeholders that carry their name.
    /// </summary>
    public class PluginPackage
    {
        public BitmapImage GetActionIcon(String name) => new BitmapImage(Array.Empty<Byte>(), "host icon " + name);

        public Byte[] GetActionIconBytes(String name) => Array.Empty<Byte>();
    }

    /// <summary>
    /// An action the host registered for the plugin's RunCommand or ApplyAdjustment.
    /// </summary>
    public class PluginAction
    {
        public PluginAction(String name, String displayName, String superGroupName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.SuperGroupName = superGroupName;
        }

        public String Name { get; }

        public String DisplayName { get; }

        public String SuperGroupName { get; set; }
    }

    public abstract class Plugin
    {
        public NativeApi NativeApi { get; } = new NativeApi();

        public PluginPackage PluginPackage { get; } = new PluginPackage();

        public virtual void Load()
        {
        }

        public virtual void Unload()
        {
        }
    }

    public abstract class SystemPlugin : Plugin
    {
        private readonly List<PluginAction> actions = new List<PluginAction>();

        public PluginInfo Info { get; } = new PluginInfo();

        public INativeMethods NativeMethods => this.NativeApi.GetNativeMethods();

        /// <summary>
        /// Host side: registers an action before the plugin is loaded.
        /// </summary>
        public void AddAction(PluginAction action) => this.actions.Add(action);

        public IReadOnlyList<PluginAction> GetActions() => this.actions.ToList();

        public virtual void RunCommand(String commandName, String parameter)
        {
        }

        public virtual void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
        }

        protected virtual Boolean TryGetActionLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            imageFileName = null;
            imageLibraryName = null;
            return false;
        }

        protected virtual Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue)
        {
            adjustmentValue = null;
            return false;
        }
    }

    public abstract class ClientApplication
    {
        /// <summary>
        /// Host side: the names the host matches running applications against.
        /// </summary>
        public String ProcessName => this.GetProcessName();

        public String BundleName => this.GetBundleName();

        protected virtual String GetProcessName() => null;

        protected virtual String GetBundleName() => null;
    }
}
