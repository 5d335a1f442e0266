/*
 * Stand-in for the host SDK's dynamic actions: commands (with profile action trees), adjustments,
 * folders and encoder pages. A change notification asks the action again for what changed, as
 * the device would to redraw, and prints it on one "[host] ..." line. The members marked host side
 * are how the host drives an action.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum DeviceControlActionType
    {
        Press,
        Rotate,
    }

    public enum PluginDynamicFolderNavigation
    {
        None,
        ButtonArea,
    }

    public abstract class PluginDynamicAction
    {
        public Plugin Plugin { get; set; }

        public String Name { get; set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public String GroupName { get; set; }

        public virtual Boolean Load() => this.OnLoad();

        public virtual Boolean Unload() => this.OnUnload();

        protected virtual Boolean OnLoad() => true;

        protected virtual Boolean OnUnload() => true;
    }

    public abstract class PluginDynamicCommand : PluginDynamicAction
    {
        protected PluginDynamicCommand()
        {
        }

        protected PluginDynamicCommand(DeviceType supportedDevices)
        {
        }

        protected PluginDynamicCommand(String displayName, String description, String groupName, DeviceType supportedDevices)
        {
            this.DisplayName = displayName;
            this.Description = description;
            this.GroupName = groupName;
        }

        public String ProfileActionKind { get; private set; }

        protected void MakeProfileAction(String kind) => this.ProfileActionKind = kind;

        protected virtual void RunCommand(String actionParameter)
        {
        }

        protected virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => this.DisplayName;

        protected virtual PluginProfileActionData GetProfileActionData() => null;

        // Host side
        public void Press(String actionParameter) => this.RunCommand(actionParameter);

        public String GetName(String actionParameter) => this.GetCommandDisplayName(actionParameter, PluginImageSize.Width90);

        public PluginProfileActionData GetProfileData() => this.GetProfileActionData();
    }

    public abstract class PluginDynamicAdjustment : PluginDynamicAction
    {
        public Int32 AdjustmentMinValue { get; set; }

        public Int32 AdjustmentMaxValue { get; set; }

        public String ResetDisplayName { get; set; }

        protected virtual void RunCommand(String actionParameter)
        {
        }

        protected virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        protected virtual PluginAdjustmentValue GetAdjustmentValueData(String actionParameter) => null;

        protected void AdjustmentValueChanged(PluginAdjustmentValue value) => HostOutput.Print($"{this.Name} value {value}");

        // Host side
        public void Press(String actionParameter) => this.RunCommand(actionParameter);

        public void Turn(String actionParameter, Int32 diff) => this.ApplyAdjustment(actionParameter, diff);

        public PluginAdjustmentValue GetValue(String actionParameter) => this.GetAdjustmentValueData(actionParameter);
    }

    public abstract class PluginDynamicFolder : PluginDynamicAction
    {
        public virtual Boolean Activate() => true;

        public virtual Boolean Deactivate() => true;

        public virtual BitmapImage GetButtonImage(PluginImageSize imageSize) => null;

        public virtual PluginDynamicFolderNavigation GetNavigationArea(DeviceType deviceType) => PluginDynamicFolderNavigation.None;

        public virtual IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType) => Enumerable.Empty<String>();

        public virtual IEnumerable<String> GetEncoderPressActionNames(DeviceType deviceType) => Enumerable.Empty<String>();

        /// <summary>
        /// The encoder press names for the device the host shows the folder on.
        /// </summary>
        public IEnumerable<String> GetEncoderPressActionNames() => this.GetEncoderPressActionNames(DeviceType.None);

        public virtual IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType) => Enumerable.Empty<String>();

        public virtual IEnumerable<String> GetWheelToolNames() => Enumerable.Empty<String>();

        public virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        public virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => null;

        public virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        public virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize) => null;

        public virtual LibraryImage GetAdjustmentLibraryImage(String actionParameter) => null;

        public virtual String GetAdjustmentValue(String actionParameter) => null;

        public virtual void RunCommand(String actionParameter)
        {
        }

        public virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        protected String CreateCommandName(String actionParameter) => actionParameter;

        protected String CreateAdjustmentName(String actionParameter) => actionParameter;

        public void Close() => HostOutput.Print($"{this.DisplayName} closed");

        protected void ButtonActionNamesChanged() => HostOutput.Print($"{this.DisplayName} buttons: {HostOutput.Join(this.GetButtonPressActionNames(DeviceType.None))}");

        protected void EncoderActionNamesChanged() => HostOutput.Print($"{this.DisplayName} encoders: {HostOutput.Join(this.GetEncoderRotateActionNames(DeviceType.None))}");

        protected void CommandImageChanged(String actionParameter)
            => HostOutput.Print($"{this.DisplayName} {actionParameter}: {this.GetCommandDisplayName(actionParameter, PluginImageSize.Width90)}, {this.GetCommandImage(actionParameter, PluginImageSize.Width90)?.ToString() ?? "no image"}");

        protected void AdjustmentImageChanged(String actionParameter)
            => HostOutput.Print($"{this.DisplayName} {actionParameter}: {this.GetAdjustmentDisplayName(actionParameter, PluginImageSize.Width90)}, {this.GetAdjustmentImage(actionParameter, PluginImageSize.Width90)?.ToString() ?? this.GetAdjustmentLibraryImage(actionParameter)?.ToString() ?? "no image"}");

        protected void AdjustmentValueChanged(String actionParameter) => HostOutput.Print($"{this.DisplayName} {actionParameter}: value {this.GetAdjustmentValue(actionParameter)}");
    }

    public abstract class PluginDynamicEncoderPage : PluginDynamicAction
    {
        protected PluginDynamicEncoderPage(String displayName) => this.DisplayName = displayName;

        protected virtual IEnumerable<String> GetActions(DeviceControlActionType controlActionType) => Enumerable.Empty<String>();

        protected virtual void RunCommand(String actionParameter)
        {
        }

        protected virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        protected virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        protected virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        protected virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => null;

        protected virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize) => null;

        protected virtual Boolean TryGetAdjustmentValue(String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            adjustmentValue = 0;
            adjustmentValueString = null;
            return false;
        }

        protected String CreateCommandString(String actionParameter) => actionParameter;

        protected String CreateAdjustmentString(String actionParameter) => actionParameter;

        protected void OnActionsChanged() => HostOutput.Print($"{this.DisplayName} actions: {HostOutput.Join(this.GetActions(DeviceControlActionType.Rotate))}");

        protected void OnCommandImageChanged(String actionParameter) => HostOutput.Print($"{this.DisplayName} {actionParameter}: {this.GetName(actionParameter)}, {this.GetCommandImage(actionParameter, PluginImageSize.Width90)?.ToString() ?? "no image"}");

        protected void OnAdjustmentImageChanged(String actionParameter) => HostOutput.Print($"{this.DisplayName} {actionParameter}: {this.GetAdjustmentName(actionParameter)}, {this.GetAdjustmentImage(actionParameter, PluginImageSize.Width90)?.ToString() ?? "no image"}");

        protected void OnAdjustmentValueChanged(String actionParameter) => HostOutput.Print($"{this.DisplayName} {actionParameter}: value {this.GetValue(actionParameter)}");

        // Host side
        public IEnumerable<String> GetActionNames(DeviceControlActionType controlActionType) => this.GetActions(controlActionType);

        public void Press(String actionParameter) => this.RunCommand(actionParameter);

        public void Turn(String actionParameter, Int32 diff) => this.ApplyAdjustment(actionParameter, diff);

        public String GetName(String actionParameter) => this.GetCommandDisplayName(actionParameter, PluginImageSize.Width90);

        public String GetAdjustmentName(String actionParameter) => this.GetAdjustmentDisplayName(actionParameter, PluginImageSize.Width90);

        public String GetValue(String actionParameter) => this.TryGetAdjustmentValue(actionParameter, out _, out var value) ? value : null;

        public BitmapImage GetImage(String actionParameter) => this.GetCommandImage(actionParameter, PluginImageSize.Width90);
    }

    public class PluginProfileActionData
    {
    }

    public class PluginProfileActionTreeNode
    {
        public PluginProfileActionTreeNode(String name, String displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        public String Name { get; }

        public String DisplayName { get; }

        public List<PluginProfileActionTreeNode> Nodes { get; } = new List<PluginProfileActionTreeNode>();

        public List<PluginProfileActionTreeNode> Items { get; } = new List<PluginProfileActionTreeNode>();

        public PluginProfileActionTreeNode AddNode(String name, String description)
        {
            var node = new PluginProfileActionTreeNode(name, name);
            this.Nodes.Add(node);
            return node;
        }

        public void AddItem(String name, String displayName, String description) => this.Items.Add(new PluginProfileActionTreeNode(name, displayName));
    }

    public class PluginProfileActionTree : PluginProfileActionData
    {
        public PluginProfileActionTree(String name, String description) => this.Name = name;

        public String Name { get; }

        public List<String> Levels { get; } = new List<String>();

        public PluginProfileActionTreeNode Root { get; } = new PluginProfileActionTreeNode("", "");

        public void AddLevel(String name, String description) => this.Levels.Add(name);
    }
}
