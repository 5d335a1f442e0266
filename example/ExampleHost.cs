/*
 * The host's part, and no more: loads DefaultWinPlugin.dll, creates its plugin class, client
 * application and every dynamic action class, sets their Plugin and loads them, registers the
 * action names the plugin's RunCommand and ApplyAdjustment handle, and then drives the actions
 * one command line at a time, printing what the host would show. Tests load the plugin through it.
 */
namespace Example
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using Zalbevan;
    using Zalbevan.Devices.Zalbevan2Devices;

    public class ExampleHost
    {
        public SystemPlugin Plugin { get; }

        public ClientApplication Application { get; }

        /// <summary>
        /// One entry for each dynamic action type found, in the order GetTypes returns them. An
        /// action whose Load returned false is still listed, can still be driven, and is still
        /// unloaded.
        /// </summary>
        public IReadOnlyList<PluginDynamicAction> Actions { get; }

        public ExampleHost(String assemblyPath = null)
        {
            // With no path given, DefaultWinPlugin.dll is loaded from the application's base
            // directory.
            var assembly = Assembly.LoadFrom(assemblyPath ?? Path.Combine(AppContext.BaseDirectory, "DefaultWinPlugin.dll"));
            // Only concrete types with a public parameterless constructor are candidates, because
            // Create and the action loop below instantiate them with no arguments.
            var types = assembly.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            // Creates the first candidate assignable to the base type, so if there are several,
            // the one GetTypes lists first wins. With none, First throws InvalidOperationException
            // and no host is built.
            Object Create(Type baseType) => Activator.CreateInstance(types.First(baseType.IsAssignableFrom));

            this.Plugin = (SystemPlugin)Create(typeof(SystemPlugin));
            // SystemActions is looked up by its full name, not among the candidates. If the
            // assembly has no such type, GetType gives null and CreateInstance throws.
            var systemActions = Activator.CreateInstance(assembly.GetType("Zalbevan.SystemActions"));
            // GetCommandParameters is invoked with no arguments, and its result must be a
            // PluginActionParameter array or the cast throws.
            var lockParameters = (PluginActionParameter[])systemActions.GetType().GetMethod("GetCommandParameters").Invoke(systemActions, null);
            foreach (var parameter in lockParameters)
            {
                this.Plugin.AddAction(new PluginAction(parameter.Name, parameter.DisplayName, null));
            }

            // These are added before Load, so every action name is in place by the time the
            // plugin's Load runs.
            this.Plugin.AddAction(new PluginAction("volume_increase", "Volume up", null));
            this.Plugin.AddAction(new PluginAction("volume_decrease", "Volume down", null));
            this.Plugin.AddAction(new PluginAction("media_toggle", "Play / pause", "Media"));
            this.Plugin.AddAction(new PluginAction("media_stop", "Stop", "Media"));
            this.Plugin.AddAction(new PluginAction("media_next", "Next track", "Media"));
            this.Plugin.AddAction(new PluginAction("media_prev", "Previous track", "Media"));
            this.Plugin.AddAction(new PluginAction("menubar", "Menu bar", null));
            this.Plugin.AddAction(new PluginAction("monitor_set_brightness", "Brightness 75", "Monitor"));
            this.Plugin.AddAction(new PluginAction("monitor_change_brightness", "Brightness", "Monitor"));
            // The plugin is loaded before any dynamic action exists, so each action below gets an
            // already loaded plugin.
            this.Plugin.Load();

            this.Application = (ClientApplication)Create(typeof(ClientApplication));

            var actions = new List<PluginDynamicAction>();
            foreach (var type in types.Where(typeof(PluginDynamicAction).IsAssignableFrom))
            {
                var action = (PluginDynamicAction)Activator.CreateInstance(type);
                // Plugin is set before Load so that the action's own Load already sees it.
                action.Plugin = this.Plugin;
                if (!action.Load())
                {
                    Console.WriteLine($"{type.Name} failed to load");
                }

                actions.Add(action);
            }

            this.Actions = actions;
        }

        /// <summary>
        /// Unloads every action and then the plugin, as the host does when it closes.
        /// </summary>
        public void Unload()
        {
            // Actions go first and the plugin last, the reverse of the load order. The results of
            // the Unload calls are not checked.
            foreach (var action in this.Actions)
            {
                action.Unload();
            }

            this.Plugin.Unload();
        }

        /// <summary>
        /// Waits until the work the plugin queued (BeginInvoke, the 100 ms rebuild timer, default
        /// device handling) has run, so what it prints comes before the next command.
        /// </summary>
        public static void Settle()
        {
            // Each round records Helpers.Finished and sleeps 150 ms, so a 100 ms timer started by
            // the command has fired. It then polls every 10 ms until Helpers.Pending and the
            // thread pool queue are both empty. If Finished moved meanwhile, say from 5 to 6,
            // another round runs. The loop ends once a whole round sees it stay at 6, so every
            // call waits at least 150 ms.
            Int64 finished;
            do
            {
                finished = Helpers.Finished;
                Thread.Sleep(150);
                while (Helpers.Pending > 0 || ThreadPool.PendingWorkItemCount > 0)
                {
                    Thread.Sleep(10);
                }
            }
            while (finished != Helpers.Finished);
        }

        /// <summary>
        /// Runs one command line and lets its queued work settle.
        /// </summary>
        public void Execute(String line)
        {
            line = line.Trim();
            // A blank or all-space line does nothing and skips Settle.
            if (line.Length == 0)
            {
                return;
            }

            try
            {
                this.Dispatch(line);
            }
            catch (Exception ex)
            {
                // Any exception, including a bad number or enum name from the parsing in Dispatch,
                // is printed instead of ending the read loop. A TargetInvocationException that has
                // an inner exception shows the inner message. Settle still runs afterwards.
                Console.WriteLine($"error: {(ex is TargetInvocationException { InnerException: { } inner } ? inner : ex).Message}");
            }

            Settle();
        }

        private void Dispatch(String line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0].ToLowerInvariant())
            {
                case "actions":
                    this.PrintActions();
                    return;
                // The words after the action name are joined with single spaces into the
                // parameter, or null if there are none. So "run media_stop" calls
                // RunCommand("media_stop", null), and "run x a  b" calls RunCommand("x", "a b"). A
                // bare "run" falls through to the action matching.
                case "run" when words.Length > 1:
                    this.Plugin.RunCommand(words[1], words.Length > 2 ? String.Join(' ', words.Skip(2)) : null);
                    return;
                // Only a line of exactly three words reaches ApplyAdjustment, with a null
                // parameter and the third word as the diff: "adjust monitor_change_brightness -5"
                // gives -5. Any other word count falls through to the action matching.
                case "adjust" when words.Length == 3:
                    this.Plugin.ApplyAdjustment(words[1], null, Int32.Parse(words[2]));
                    return;
            }

            // The longest action name the line starts with, then the verb and its arguments.
            // A class name or display name goes before a plain name of the same length.
            var match = this.Actions
                .SelectMany(a => new[] { a.GetType().Name, a.DisplayName, a.Name }.Select((n, rank) => (Action: a, Name: n, Rank: rank)))
                .Where(m => m.Name != null && line.StartsWith(m.Name + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(m => m.Name.Length).ThenBy(m => m.Rank)
                .FirstOrDefault();
            // With no match, FirstOrDefault gives the default tuple, whose Action is null. Because
            // a space must follow the name, a line holding only an action name and no verb also
            // ends here.
            if (match.Action == null)
            {
                Console.WriteLine($"unknown action or command: {line}");
                return;
            }

            // Traced for an action named Foo and the line "Foo turn app 3": rest is "turn app 3",
            // verb "turn", argument and parameter "app 3", lastSpace 3. So DiffParameter() is
            // "app" and Diff() is 3. For "Foo turn 2", lastSpace is -1, DiffParameter() is null
            // and Diff() parses "2".
            var rest = line.Substring(match.Name.Length).Trim();
            var verb = rest.Split(' ')[0].ToLowerInvariant();
            var argument = rest.Substring(verb.Length).Trim();
            var parameter = argument.Length == 0 ? null : argument;
            var lastSpace = argument.LastIndexOf(' ');
            // As local functions, these parse only for the verbs that call them. A non-number
            // there throws FormatException, which Execute prints.
            Int32 Diff() => Int32.Parse(argument.Substring(lastSpace + 1));
            String DiffParameter() => lastSpace < 0 ? null : argument.Substring(0, lastSpace);

            // The case is chosen by the action's runtime type together with the lowercased verb. A
            // verb not listed for that kind of action lands in default.
            switch (match.Action, verb)
            {
                case (PluginDynamicFolder folder, "list"):
                    // Without an argument, the folder is listed for DeviceType.None. Otherwise the
                    // argument is parsed as a DeviceType name, ignoring case, and an undefined
                    // name throws ArgumentException.
                    this.PrintFolder(folder, parameter == null ? DeviceType.None : Enum.Parse<DeviceType>(parameter, true));
                    break;
                case (PluginDynamicFolder folder, "press"):
                    folder.RunCommand(parameter);
                    break;
                case (PluginDynamicFolder folder, "turn"):
                    folder.ApplyAdjustment(DiffParameter(), Diff());
                    break;
                case (PluginDynamicFolder folder, "open"):
                    folder.Activate();
                    break;
                case (PluginDynamicFolder folder, "close"):
                    folder.Deactivate();
                    break;
                case (PluginDynamicEncoderPage page, "list"):
                    foreach (var type in new[] { DeviceControlActionType.Press, DeviceControlActionType.Rotate })
                    {
                        foreach (var name in page.GetActionNames(type))
                        {
                            Console.WriteLine($"  {type} {name}: {page.GetName(name)} | {page.GetAdjustmentName(name)} = {page.GetValue(name)} | {Show(page.GetImage(name))}");
                        }
                    }

                    break;
                case (PluginDynamicEncoderPage page, "press"):
                    page.Press(parameter);
                    break;
                case (PluginDynamicEncoderPage page, "turn"):
                    page.Turn(DiffParameter(), Diff());
                    break;
                case (PluginDynamicAdjustment adjustment, "list"):
                    Console.WriteLine($"  {adjustment.Name}: {adjustment.GetValue(parameter)}");
                    break;
                case (PluginDynamicAdjustment adjustment, "press"):
                    adjustment.Press(parameter);
                    break;
                case (PluginDynamicAdjustment adjustment, "turn"):
                    adjustment.Turn(DiffParameter(), Diff());
                    break;
                case (PluginDynamicCommand command, "list"):
                    Console.WriteLine($"  {parameter}: {command.GetName(parameter)}");
                    break;
                case (PluginDynamicCommand command, "press"):
                    command.Press(parameter);
                    break;
                case (PluginDynamicCommand command, "tree"):
                    PrintTree(command.GetProfileData() as PluginProfileActionTree);
                    break;
                case (WheelTool tool, "tap"):
                    tool.Touch(DeviceTouchEventType.Tap, false);
                    break;
                case (WheelTool tool, "longtap"):
                    // The second argument is true only when the whole argument is "fn", in any
                    // case. A plain tap always passes false.
                    tool.Touch(DeviceTouchEventType.LongTap, argument.Equals("fn", StringComparison.OrdinalIgnoreCase));
                    break;
                case (WheelTool tool, "turn"):
                    // Only the last word is the amount. Any words before it are ignored for a
                    // wheel tool.
                    tool.Turn(Diff());
                    break;
                case (WheelTool tool, "draw"):
                    Console.WriteLine($"  {tool.Draw()}");
                    break;
                default:
                    Console.WriteLine($"{match.Name} has no '{verb}'");
                    break;
            }
        }

        private static String Show(Object image) => image?.ToString() ?? "no image";

        private void PrintActions()
        {
            var info = this.Plugin.Info;
            Console.WriteLine($"{this.Plugin.GetType().Name}: icons {Show(info.Icon16x16)}, {Show(info.Icon32x32)}, {Show(info.Icon48x48)}, {Show(info.Icon256x256)}; colours {info.BackgroundColor}/{info.ForegroundColor}/{info.TextColor}");
            // Three groups are printed in turn: the actions registered on the plugin, the dynamic
            // actions (by display name, or by name when that is null), and the client application.
            foreach (var action in this.Plugin.GetActions())
            {
                Console.WriteLine($"  {action.Name}: \"{action.DisplayName}\" in {action.SuperGroupName}");
            }

            foreach (var action in this.Actions)
            {
                Console.WriteLine($"  {action.GetType().Name}: \"{action.DisplayName ?? action.Name}\"");
            }

            Console.WriteLine($"  {this.Application.GetType().Name}: process \"{this.Application.ProcessName}\", bundle \"{this.Application.BundleName}\"");
        }

        private void PrintFolder(PluginDynamicFolder folder, DeviceType deviceType)
        {
            Console.WriteLine($"  {folder.DisplayName}: {Show(folder.GetButtonImage(PluginImageSize.Width90))}, navigation {folder.GetNavigationArea(deviceType)}");
            foreach (var name in folder.GetButtonPressActionNames(deviceType))
            {
                // A null entry in the name list prints as a bare dash, keeping its place in the
                // list.
                Console.WriteLine(name == null ? "  button -" : $"  button {name}: {folder.GetCommandDisplayName(name, PluginImageSize.Width90)} | {Show(folder.GetCommandImage(name, PluginImageSize.Width90))}");
            }

            foreach (var name in folder.GetEncoderRotateActionNames(deviceType))
            {
                // The library image is shown only when GetAdjustmentImage returns null. The cast
                // to Object lets ?? join the two image types.
                Console.WriteLine(name == null ? "  encoder -" : $"  encoder {name}: {folder.GetAdjustmentDisplayName(name, PluginImageSize.Width90)} = {folder.GetAdjustmentValue(name)} | {Show((Object)folder.GetAdjustmentImage(name, PluginImageSize.Width90) ?? folder.GetAdjustmentLibraryImage(name))}");
            }
        }

        private static void PrintTree(PluginProfileActionTree tree)
        {
            Console.WriteLine($"  {tree.Name} ({String.Join(" / ", tree.Levels)})");
            // Only the root's direct nodes and their items are printed; nodes nested deeper are
            // not.
            foreach (var node in tree.Root.Nodes)
            {
                Console.WriteLine($"  {node.DisplayName}");
                foreach (var item in node.Items)
                {
                    Console.WriteLine($"    {item.Name}: {item.DisplayName}");
                }
            }
        }
    }
}
