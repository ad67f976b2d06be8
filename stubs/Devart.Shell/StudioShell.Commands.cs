// Stand-in for the maker's studio shell: its commands, and the menus and toolbars that show them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Devart.Shell
{
    public sealed partial class StudioShell
    {
        sealed class Command : ICommand
        {
            public string Name, Category, Group, ToolTip;
            public int Priority;
            public CommandHandler Execute, Update;

            public string Text { get; set; }
            public Image Image { get { return null; } }
            public bool Enabled { get { return true; } }
            public bool Visible { get { return true; } }
        }

        /// <summary>
        /// Commands by category and name, run by the handlers registered for them.
        /// </summary>
        sealed class CommandService : ICommandService, ICommandTarget
        {
            readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

            static string Key(string category, string name)
            {
                return category + "." + name;
            }

            public ICommand AddCommand(string name, string category, string group, string text, string toolTip, int priority, CommandBehaviour behaviour)
            {
                Command command = new Command { Name = name, Category = category, Group = group, Text = text, ToolTip = toolTip, Priority = priority };
                commands[Key(category, name)] = command;
                return command;
            }

            public ICommand FindCommand(string category, string name)
            {
                Command command;
                return commands.TryGetValue(Key(category, name), out command) ? command : null;
            }

            public void RegisterCommandHandlers(string name, string category, CommandHandler executeHandler, CommandHandler updateHandler)
            {
                Command command = (Command)FindCommand(category, name);
                command.Execute = executeHandler;
                command.Update = updateHandler;
            }

            public CommandStatus UpdateCommand(ICommand command, object context)
            {
                CommandStatus status = CommandStatus.Success;
                Command known = command as Command;
                if (known != null && known.Update != null)
                    known.Update(command, ref status, context);
                return status;
            }

            public void InvokeCommand(ICommand command, object parameter)
            {
                Command known = command as Command;
                if (known == null || known.Execute == null)
                    return;
                CommandStatus status = CommandStatus.Success;
                try
                {
                    known.Execute(command, ref status, parameter);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    ServiceManager.HandleException(command, e);
                }
            }

            public void InvokeCommand(string name, string category, object parameter)
            {
                InvokeCommand(FindCommand(category, name), parameter);
            }
        }

        /// <summary>
        /// Menus and toolbars by name; a bar shows its sub-bars and command controls by priority. A
        /// control whose command the shell does not know shows disabled, under the command's name.
        /// </summary>
        sealed class CommandBarService : ICommandBarService
        {
            sealed class Bar
            {
                public string Name, Text, Parent;
                public CommandBarType Type;
                public int Priority;
            }

            sealed class BarControl
            {
                public CommandBarControlType Type;
                public string Command, Category, Bar, Popup;
                public int Priority;
                public CommandBarItemFlags Flags;
            }

            const string MainMenu = "CRMainMenu";
            readonly StudioShell shell;
            readonly Dictionary<string, Bar> bars = new Dictionary<string, Bar>();
            readonly List<BarControl> controls = new List<BarControl>();
            readonly ToolStripPanel toolbars = new ToolStripPanel { Dock = DockStyle.Top };

            public CommandBarService(StudioShell shell)
            {
                this.shell = shell;
                shell.window.Controls.Add(toolbars);
                shell.window.Controls.SetChildIndex(shell.mainMenu, shell.window.Controls.Count - 1);
                shell.window.Load += (sender, e) => Rebuild();
            }

            /// <summary>
            /// The bars every shell has.
            /// </summary>
            public void AddStandardBars()
            {
                AddCommandBar(CommandBarType.Menu, MainMenu, null, null, 0, true, null, null, Guid.Empty);
                AddCommandBar(CommandBarType.Menu, "CRFileMenu", "&File", MainMenu, 100, true, null, null, Guid.Empty);
                AddCommandBar(CommandBarType.Menu, "CRFileNew", "&New", "CRFileMenu", 100, true, null, null, Guid.Empty);
                AddCommandBar(CommandBarType.Menu, "CRViewMenu", "&View", MainMenu, 300, true, null, null, Guid.Empty);
                AddCommandBar(CommandBarType.Menu, "CRViewOtherWindowsMenu", "Other &Windows", "CRViewMenu", 2000, true, null, null, Guid.Empty);
                AddCommandBar(CommandBarType.Menu, "CRHelpMenu", "&Help", MainMenu, 900, true, null, null, Guid.Empty);
                AddCommandBar(CommandBarType.Toolbar, "Connection", "Connection", null, 20, true, null, null, Guid.Empty);
            }

            public void AddCommandBar(CommandBarType type, string name, string text, string parentBar, int priority, bool visible, object image, object tag, Guid id)
            {
                bars[name] = new Bar { Name = name, Type = type, Text = text, Parent = parentBar, Priority = priority };
                Rebuild();
            }

            public void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority)
            {
                AddBarControl(type, command, category, bar, priority, CommandBarItemFlags.None, null);
            }

            public void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority, CommandBarItemFlags flags)
            {
                AddBarControl(type, command, category, bar, priority, flags, null);
            }

            public void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority, string popupName)
            {
                AddBarControl(type, command, category, bar, priority, CommandBarItemFlags.None, popupName);
            }

            void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority, CommandBarItemFlags flags, string popupName)
            {
                controls.Add(new BarControl { Type = type, Command = command, Category = category, Bar = bar, Priority = priority, Flags = flags, Popup = popupName });
                Rebuild();
            }

            /// <summary>
            /// Builds the main menu and the toolbars anew from the bars and controls.
            /// </summary>
            void Rebuild()
            {
                shell.mainMenu.Items.Clear();
                shell.mainMenu.Items.AddRange(Items(MainMenu).ToArray());
                toolbars.Controls.Clear();
                foreach (Bar bar in bars.Values.Where(b => b.Type == CommandBarType.Toolbar).OrderBy(b => b.Priority))
                {
                    ToolStrip strip = new ToolStrip { Name = bar.Name, Text = bar.Text };
                    strip.Items.AddRange(Items(bar.Name).ToArray());
                    toolbars.Join(strip);
                }
            }

            IEnumerable<ToolStripItem> Items(string barName)
            {
                var children = bars.Values.Where(b => b.Parent == barName).Select(b => new { b.Priority, Bar = b, Control = (BarControl)null })
                    .Concat(controls.Where(c => c.Bar == barName).Select(c => new { c.Priority, Bar = (Bar)null, Control = c }))
                    .OrderBy(child => child.Priority);
                bool first = true;
                foreach (var child in children)
                {
                    if (child.Bar != null)
                    {
                        ToolStripMenuItem menu = new ToolStripMenuItem(child.Bar.Text) { Name = child.Bar.Name };
                        menu.DropDownItems.AddRange(Items(child.Bar.Name).ToArray());
                        yield return menu;
                    }
                    else
                    {
                        if (!first && (child.Control.Flags & CommandBarItemFlags.BeginGroup) != 0)
                            yield return new ToolStripSeparator();
                        yield return Item(child.Control);
                    }
                    first = false;
                }
            }

            ToolStripItem Item(BarControl control)
            {
                ICommand command = shell.commands.FindCommand(control.Category, control.Command);
                string text = command != null && command.Text != null ? command.Text : control.Command;
                ToolStripMenuItem item = new ToolStripMenuItem(text) { Name = control.Command, Enabled = command != null };
                item.Click += (sender, e) => shell.commands.InvokeCommand(command, null);
                if (control.Type != CommandBarControlType.Command)
                {
                    item.DropDownItems.Add(new ToolStripMenuItem(control.Popup) { Enabled = false });
                    item.DropDownOpening += (sender, e) => FillPopup(item, control.Popup);
                }
                return item;
            }

            /// <summary>
            /// The recent-files popup lists the recent files; other popups have no entries here.
            /// </summary>
            void FillPopup(ToolStripMenuItem item, string popup)
            {
                item.DropDownItems.Clear();
                if (popup != "PopupRecentFiles")
                    return;
                foreach (string path in ((IRecentFileProvider)ServiceManager.Documents).RecentFiles)
                {
                    string file = path;
                    item.DropDownItems.Add(file, null, (sender, e) => ServiceManager.UIShell.OpenEditor(file));
                }
            }
        }
    }
}
