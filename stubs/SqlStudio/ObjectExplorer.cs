// Stand-in for the Object Explorer contracts of SQL Server Management Studio, as the add-in uses
// them (SSMS's own assemblies are not served).
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management
{
    /// <summary>
    /// Gives the action context (selection) and the Object Explorer navigation context.
    /// </summary>
    public interface IContextService
    {
    }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    [Guid("C3A2F0B7-5E1D-4B6A-9F3C-8D2E7A1B4C05")]
    public interface IObjectExplorerService : IServiceProvider
    {
        void GetSelectedNodes(out int nodeCount, out INodeInformation[] nodes);
    }

    /// <summary>
    /// A node as an object of the server: its URN context, its parent object and its services.
    /// </summary>
    public interface INodeInformation : IServiceProvider
    {
        string Context { get; }
        INodeInformation Parent { get; }
        string Name { get; }
    }

    public interface INavigableItem
    {
        INodeInformation Context { get; }
        object Tag { get; }
    }

    public interface INodeWithDrag
    {
        bool CanDrag { get; }
    }

    /// <summary>
    /// The nodes under one server; EndAsynchronousUpdate follows every enumeration of children.
    /// </summary>
    public interface IExplorerHierarchy
    {
        event EventHandler EndAsynchronousUpdate;
        TreeNode Root { get; }
    }

    public interface INavigationContextProvider
    {
        NodesChangedEvent ItemsRefreshed { get; }
    }

    public interface INavigationContext
    {
        string Context { get; }
    }

    public delegate void NodesChangedEventHandler(object sender, NodesChangedEventArgs args);

    public class NodesChangedEventArgs : EventArgs
    {
        public NodesChangedEventArgs(IEnumerable changedNodes)
        {
            ChangedNodes = changedNodes;
        }

        public IEnumerable ChangedNodes { get; private set; }
    }

    public class NodesChangedEvent
    {
        public event NodesChangedEventHandler Event;

        internal void Raise(object sender, IEnumerable changedNodes)
        {
            NodesChangedEventHandler handler = Event;
            if (handler != null)
                handler(sender, new NodesChangedEventArgs(changedNodes));
        }
    }

    public interface IMenuHandler
    {
    }

    /// <summary>
    /// A context-menu item that builds its own Windows Forms items.
    /// </summary>
    public interface IWinformsMenuHandler
    {
        ToolStripItem[] GetMenuItems();
    }

    /// <summary>
    /// Base of the items added to a node's menu handler.
    /// </summary>
    public abstract class ToolsMenuItemBase
    {
        public abstract void UpdateMenuCommandStatus(MenuCommand menuCommand);
        protected abstract void Invoke();
        public abstract object Clone();
    }
}
