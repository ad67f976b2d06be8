/*
 * Adds the add-in's items to Object Explorer's native context menus. Items are registered first.
 * Start then subscribes to the ActionContext's CurrentContextChanged event, which it reaches by
 * reflection through the SqlStudio context service. On each selection change, the menu handler of
 * the first selected node is extended once. Each top-level item whose pattern matches that node's
 * context is passed to the handler's AddChild method.
 */
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.Vs;
using Devart.Shell;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dte = EnvDTE;

namespace Devart.DbForge.Sms2008R2
{
    class ObjectExplorerMenuHandler : IObjectExplorerMenuHandler
    {
        /// <summary>
        /// Top-level items only. Their sub items travel inside them.
        /// </summary>
        List<MenuItem> menuItems = new List<MenuItem>();
        /// <summary>
        /// Menu handlers that have already been given their items.
        /// </summary>
        List<IMenuHandler> processedMenus = new List<IMenuHandler>();
        /// <summary>
        /// Set at the end of Start. After that, AddMenuItem throws ArgumentException.
        /// </summary>
        bool started = false;

        IObjectExplorerService explorerService;

        public IDbExplorerMenuItem AddMenuItem(object command, NodeType nodeType)
        {
            if (started)
                throw new ArgumentException("Cannot add item while add-in is started.");

            // The command must be an ICommand or the cast throws InvalidCastException.
            MenuItem item = new MenuItem((ICommand)command, nodeType);
			menuItems.Add(item);
            return item;
        }

		public IDbExplorerMenuItem AddSubMenuItem(IDbExplorerMenuItem parent, object command)
		{
			// The parent must be a MenuItem returned by this handler, or the cast throws.
			MenuItem parentMenuItem = (MenuItem)parent;
			MenuItem item = parentMenuItem.AddSubItem((ICommand)command);
            return item;
		}

        public IDbExplorerMenuItem AddMenuItem(string text, System.Drawing.Image image, NodeType nodeType, EventHandler invoke)
        {
            if (started)
                throw new ArgumentException("Cannot add item while add-in is started.");

            MenuItem item = new MenuItem(text, image, nodeType, invoke);
            menuItems.Add(item);
            return item;
        }

        public IDbExplorerMenuItem AddSubMenuItem(IDbExplorerMenuItem parent, string text, System.Drawing.Image image, EventHandler invoke)
        {
            MenuItem parentMenuItem = (MenuItem)parent;
            MenuItem item = parentMenuItem.AddSubItem(text, image, invoke);
            return item;
        }

        public void AddSeparator(IDbExplorerMenuItem parent)
        {
            MenuItem parentMenuItem = (MenuItem)parent;
            parentMenuItem.AddSeparator();
        }

        public void Start()
        {
            Guid guid = typeof(IObjectExplorerService).GUID;
            IntPtr ptr;

            ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)ServicesSupplier.Dte).QueryService(ref guid, ref guid, out ptr);
            explorerService = Marshal.GetObjectForIUnknown(ptr) as IObjectExplorerService;
            Marshal.Release(ptr);

            Assembly sqlStudioAssembly = ReflectionUtils.GetAssembly("Microsoft.SqlServer.Management.SDK.SqlStudio", false);
            // Passing true makes GetType throw if the type is missing, so Start fails before
            // started is set.
            Type contextServiteType = sqlStudioAssembly.GetType("Microsoft.SqlServer.Management.IContextService", true);

            object contextService = explorerService.GetService(contextServiteType);
            object actionContext = contextService.Get<object>("ActionContext");

            actionContext.AddEventHandler("CurrentContextChanged", new EventHandler(ActionContext_CurrentContextChanged));
            // Reached only if every earlier step succeeded. If Start throws, items can still be
            // added.
            started = true;
        }

        private void ActionContext_CurrentContextChanged(object sender, EventArgs e)
        {
            INodeInformation[] nodes;
            int count;
            explorerService.GetSelectedNodes(out count, out nodes);

            if (count <= 0)
                return;

            INodeInformation node = nodes[0];

            // Nodes whose services include no IMenuHandler are skipped.
            IMenuHandler menuHandler = node.GetService(typeof(IMenuHandler)) as IMenuHandler;
            // Each menu handler is extended once; without this check items would be added again on
            // every selection change. A node without a menu handler has no menu to extend.
            if (menuHandler != null && !processedMenus.Contains(menuHandler))
            {
                MethodInfo addChildMethodInfo = menuHandler.GetType().GetMethod("AddChild");

                for (int i = 0; i < menuItems.Count; i++)
                {
                    // Every top-level item's MatchPattern is read here, so each must have a node
                    // type other than None, or this throws. Example: for context
                    // "Server[@Name='s']/Database[@Name='d']", Database items match and Index
                    // items do not.
                    System.Text.RegularExpressions.Regex itemReEx = new System.Text.RegularExpressions.Regex(menuItems[i].MatchPattern);

                    System.Text.RegularExpressions.Match itemMatch = itemReEx.Match(node.Context);

                    if (itemMatch.Success)
                        addChildMethodInfo.Invoke(menuHandler, new object[] { string.Empty, menuItems[i] });
                }

                // A handler is extended only once, so the node context seen the first time decides
                // which items that menu gets.
                processedMenus.Add(menuHandler);
            }
        }
    }
}
