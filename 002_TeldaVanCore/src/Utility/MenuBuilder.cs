/*
 * Turns objects into context-menu commands and then into WPF menu items. AddObject can be called
 * for several objects, and each call adds to one shared command list. For an app object it also
 * adds an Open command and one command for each suitable job or SQL generator. After that,
 * GetMenuItems builds a nested MenuItem tree, sorted by weight. Each click goes through
 * ContextMenuActionDispatcher and runs every action merged under that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using log4net;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.Utility
{
    public enum MenuBuilderCreateItemType {
        MenuItem,
        Ribbon
    }

    /// <summary>
    /// These are sort keys, and lower values come first. The order is OpenData (-10), then Edit1
    /// (-9), then ExportData (-8), then the generate group (1).
    /// </summary>
    public static class MenuWeights
    {
        public const int GenerateGroup = 1;
        public const int BrowserGroup = 2;

        public const int  OpenData =	-10;
        public const int Edit1 = -9;
        public const int ExportData = -8;

    }

    /// <summary>
    /// Collects the [PopupMenu] methods of the added objects (and, for app objects, their default
    /// action and the job generators that suit them); a path shared by several objects becomes one
    /// command that runs on all of them. "/" in a path makes a submenu.
    /// </summary>
    public class MenuBuilder
    {
        /// <summary>
        /// Path, ImageName and Weight come from the first object that added this path. Later
        /// objects with the same path only add their actions and enabled tests.
        /// </summary>
        public class MenuCommand
        {
            public string Path { get; set; }
            public string ImageName { get; set; }
            public int Weight { get; set; }
            internal readonly List<Action> Actions = new List<Action>();
            internal readonly List<Func<bool>> EnabledTests = new List<Func<bool>>();

            /// <summary>
            /// A command with no tests is enabled, because All over an empty list returns true. The
            /// tests run again each time this property is read.
            /// </summary>
            public bool IsEnabled => EnabledTests.All(test => test());

            /// <summary>
            /// Actions run in the order they were added. If one action throws, the actions after it
            /// do not run.
            /// </summary>
            public void Execute() => Actions.ForEach(action => action());
        }

        /// <summary>
        /// Kept in insertion order, with each path appearing once.
        /// </summary>
        readonly List<MenuCommand> _commands = new List<MenuCommand>();

        public void AddObject(object obj, bool addDefaultAction = true)
        {
            if (obj == null)
                return;
            var methods = obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var method in methods)
            {
                foreach (PopupMenuAttribute attr in method.GetCustomAttributes(typeof(PopupMenuAttribute), true))
                {
                    // The enabled test is the first public method whose PopupMenuEnabledAttribute
                    // has the same Path. It is invoked with no arguments and its result is cast to
                    // bool.
                    var enabled = methods.FirstOrDefault(m => m.GetCustomAttributes(typeof(PopupMenuEnabledAttribute), true).Cast<PopupMenuEnabledAttribute>().Any(a => a.Path == attr.Path));
                    var target = method;
                    // Invoke is called with no arguments, so a [PopupMenu] method has to take no
                    // parameters.
                    AddCommand(attr.Path, attr.ImageName, attr.Weight, () => target.Invoke(obj, null),
                        enabled == null ? null : (Func<bool>)(() => (bool)enabled.Invoke(obj, null)));
                }
            }

            var appObject = obj as AppObject;
            if (appObject == null)
                return;
            if (addDefaultAction)
                AddCommand("Open", appObject.Image, MenuWeights.OpenData, appObject.DefaultAction, null);
            var sqlGenerators = ModuleManager.Instance.SqlGenerators.OfType<SqlGenerator>().ToList();
            // Returning here means no shell context is created when there are no generators.
            if (ModuleManager.Instance.JobGenerators.Count == 0 && sqlGenerators.Count == 0)
                return;
            // This context is only used for the suitability checks. Each click creates a new
            // context for the actual generation.
            var context = TeldaVanScripting.CreateShellContext();
            foreach (var generator in ModuleManager.Instance.JobGenerators.Where(g => g.SuitableFor(appObject, context)))
            {
                var gen = generator;
                // The "Generate job/" prefix puts every job generator under one submenu. The
                // generated text opens in a new DbShell window.
                AddCommand("Generate job/" + gen.DisplayName, null, MenuWeights.GenerateGroup, () =>
                {
                    var writer = new StringWriter();
                    gen.GenerateJob(writer, appObject, TeldaVanScripting.CreateShellContext());
                    MainWindowModel.Instance.NewDbShellWindow(writer.ToString());
                }, null);
            }
            foreach (var generator in sqlGenerators.Where(g => g.SuitableFor(appObject, context)))
            {
                var gen = generator;
                AddCommand("Generate SQL/" + gen.DisplayName, null, MenuWeights.GenerateGroup, () =>
                {
                    var writer = new StringWriter();
                    // The dumper from the current connection factory writes into the same writer
                    // as the generator.
                    gen.GenerateSql(writer, appObject, DatabaseConnection.CurrentFactory.CreateDumper(writer), TeldaVanScripting.CreateShellContext());
                    MainWindowModel.Instance.NewSqlWindow(writer.ToString());
                }, null);
            }
        }

        /// <summary>
        /// Commands are merged by exact path. A null enabled test is not stored, so it never
        /// disables the merged command.
        /// </summary>
        void AddCommand(string path, string imageName, int weight, Action action, Func<bool> enabled)
        {
            var command = _commands.FirstOrDefault(c => c.Path == path);
            if (command == null)
            {
                command = new MenuCommand { Path = path, ImageName = imageName, Weight = weight };
                _commands.Add(command);
            }
            command.Actions.Add(action);
            if (enabled != null)
                command.EnabledTests.Add(enabled);
        }

        /// <summary>
        /// OrderBy is stable, so commands with equal weights keep the order in which they were
        /// added.
        /// </summary>
        public IEnumerable<MenuCommand> EnumerateCommands() => _commands.OrderBy(c => c.Weight);

        public void GetMenuItems(ItemCollection target)
        {
            foreach (var command in EnumerateCommands())
            {
                var items = target;
                var parts = command.Path.Split('/');
                // Every segment except the last becomes a submenu. A submenu is reused if its
                // string Header matches, so "Generate SQL/A" and "Generate SQL/B" share one
                // "Generate SQL" item.
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    var group = items.OfType<MenuItem>().FirstOrDefault(m => (m.Header as string) == parts[i]);
                    if (group == null)
                    {
                        group = new MenuItem { Header = parts[i] };
                        items.Add(group);
                    }
                    items = group.Items;
                }
                var cmd = command;
                // IsEnabled is read only once here, so the item's enabled state is fixed when the
                // menu is built.
                var item = new MenuItem { Header = parts[parts.Length - 1], IsEnabled = cmd.IsEnabled };
                if (cmd.ImageName != null)
                {
                    // Bound rather than assigned, so a missing image leaves the icon empty.
                    var icon = new System.Windows.Controls.Image();
                    icon.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding { Source = new Uri("pack://application:,,," + cmd.ImageName) });
                    item.Icon = icon;
                }
                item.Click += (sender, e) => ContextMenuActionDispatcher.Dispatch(cmd.Execute);
                items.Add(item);
            }
        }
    }
}
