/*
 * A context-menu entry for Object Explorer, built either from a shell command or from text, image
 * and click handler, with child entries forming a tree. MatchPattern picks an anchored regular
 * expression over a node's context path by node type. UpdateMenuCommandStatus refreshes Visible
 * and Enabled from the command, recursively. GetMenuItems then turns the tree into WinForms
 * ToolStrip items that carry those flags. Visible and Enabled start false, so the status update
 * must run before GetMenuItems or the built items are hidden and disabled.
 */
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ComponentModel = System.ComponentModel;
using Runtime = System.Runtime.InteropServices;

namespace Devart.DbForge.Sms2008R2
{
    class MenuItem : ToolsMenuItemBase, IWinformsMenuHandler, IDbExplorerMenuItem
    {
        private ICommand command;
        private string text;
        private Image image;
        private NodeType nodeType;
        private List<MenuItem> subItems;
        private EventHandler handler;

        private string databaseRegex = @"^Server\[[^\]]*\]/Database\[[^\]]*\]$";
        private string programmabilityFolderRegex = @"^Server\[[^\]]*\]\/Database\[[^\]]*\]\/Folder\[\@Name=\'UserProgrammability\'[^\]]*\]$";
        private string storedProceduresFolderRegex = @"^Server\[[^\]]*\]\/Database\[[^\]]*\]\/Folder\[\@Name=\'StoredProcedures\'[^\]]*\]$";
        private string storedProcedureRegex = @"^Server\[[^\]]*\]/Database\[[^\]]*\]/StoredProcedure\[[^\]]*\]$";
        private string indexRegex = @"^Server\[[^\]]*\]/Database\[[^\]]*\]/Table\[[^\]]*\]/Index\[[^\]]*\]$";
        /// <summary>
        /// Matches any context with at least one character other than a newline, so Connection
        /// items are offered on nearly every node.
        /// </summary>
        private string connectionRegex = @".";
		
        public MenuItem(string text, Image image, NodeType nodeType, EventHandler handler)
        {
            this.text = text;
            this.image = image;
            this.nodeType = nodeType;
            this.handler = handler;
            this.subItems = new List<MenuItem>();
        }

        public MenuItem(ICommand command, NodeType nodeType)
            : this(command.Text, command.Image, nodeType, null)
        {
            this.command = command;
        }

        private bool Visible 
        { 
            get;
            set;
        }

        private bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// The menuCommand argument is not used. The flags reset to true and are taken from the
        /// command only when UpdateCommand reports Success. Items built from a handler stay visible
        /// and enabled.
        /// </summary>
        public override void UpdateMenuCommandStatus(ComponentModel.Design.MenuCommand menuCommand)
        {
            Enabled = true;
            Visible = true;

            if (command != null)
            {
				CommandStatus status = ServiceManager.Commands.UpdateCommand(command, null);
                if (status == CommandStatus.Success)
                {
                    Enabled = command.Enabled;
                    Visible = command.Visible;
                }
            }

            foreach (MenuItem item in subItems)
            {
                item.UpdateMenuCommandStatus(null);
            }
        }

        public string Name
        {
            get { return text; }
        }

        /// <summary>
        /// Sub items and separators are created with NodeType.None, so reading this on them throws
        /// ArgumentException. Only top-level items are meant to be matched.
        /// </summary>
        public string MatchPattern
        {
            get
            {
                switch (nodeType)
                {
                    case NodeType.Database:
                        return databaseRegex;

                    case NodeType.Index:
                        return indexRegex;

                    case NodeType.Connection:
                        return connectionRegex;

                    case NodeType.ProgrammabilityFolder:
                        return programmabilityFolderRegex;

                    case NodeType.StoredProceduresFolder:
                        return storedProceduresFolderRegex;

                    case NodeType.StoredProcedure:
                        return storedProcedureRegex;

                    default:
                        throw new ArgumentException("Unsupported node type.");
                }
            }
        }

        public MenuItem AddSubItem(ICommand command)
        {
            MenuItem item = new MenuItem(command, NodeType.None);
			subItems.Add(item);
            return item;
        }

		public MenuItem AddSubItem(string text, Image image, EventHandler handler)
		{
            MenuItem item = new MenuItem(text, image, NodeType.None, handler);
            subItems.Add(item);
			return item;
		}	

        /// <summary>
        /// A separator is just an entry whose text is "-". GetMenuItems turns any entry with that
        /// text into a ToolStripSeparator.
        /// </summary>
        public void AddSeparator()
        {
            MenuItem item = new MenuItem("-", null, NodeType.None, null);
            subItems.Add(item);
        }

		protected override void Invoke()
		{
			// Do Nothing
		}

        public override object Clone()
        {
            return new ToolStripMenuItem();
        }

        #region IWinformsMenuHandler Members

        /// <summary>
        /// Builds new ToolStrip objects on every call. The array always holds exactly one item,
        /// which is why each child contributes element [0]. An entry with children becomes a
        /// submenu holding the children's items. The click handler is attached to every built item.
        /// </summary>
        public ToolStripItem[] GetMenuItems()
        {
            ToolStripItem result = null;
            if (subItems.Count > 0)
            {
                ToolStripItem[] subMenuItems = new ToolStripItem[subItems.Count];
                for (int i = 0; i < subItems.Count; i++)
                {
                    subMenuItems[i] = subItems[i].GetMenuItems()[0];
                }

				if (text == "-")
				{
					result = new ToolStripSeparator();
				}
				else
				{
					result = new ToolStripMenuItem(text, image, subMenuItems);
				}
            }
			else
			{
				if (text == "-")
				{
					result = new ToolStripSeparator();
				}
				else
				{
					result = new ToolStripMenuItem(text, image);
				}
			}

            if (result != null)
            {
                result.Visible = Visible;
                result.Enabled = Enabled;
                result.Click += menuItem_Click;
            }
            return new ToolStripItem[] { result };
        }

        /// <summary>
        /// Separators are not ToolStripMenuItem, so their clicks do nothing. When an entry has both
        /// a command and a handler, the command runs and the handler is skipped.
        /// </summary>
        private void menuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null && command != null)
            {
                ServiceManager.Commands.InvokeCommand(command, null);
            }
            else if (menuItem != null && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
