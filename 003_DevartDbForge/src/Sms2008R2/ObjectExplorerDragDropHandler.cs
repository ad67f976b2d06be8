/*
 * Lets nodes be dragged out of Object Explorer. The constructor fetches the Object Explorer
 * service from the DTE and hooks ItemDrag on its tree. When a draggable node is dragged, its
 * context is turned into a DbExplorerNode and a copy drag is started with that node as data.
 */
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.Vs;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;


using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Devart.DbForge.Sms2008R2
{
    class ObjectExplorerDragDropHandler : IObjectExplorerDragDropHandler
    {
        public ObjectExplorerDragDropHandler()
        {
            // The interface GUID is passed to QueryService both as the service id and as the
            // requested interface id.
            Guid guid = typeof(IObjectExplorerService).GUID;
            IntPtr ptr;

            ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)ServicesSupplier.Dte).QueryService(ref guid, ref guid, out ptr);
            var ores = Marshal.GetObjectForIUnknown(ptr) as IObjectExplorerService;
            // Releases the reference returned by QueryService. The managed wrapper keeps its own
            // reference to the COM object.
            Marshal.Release(ptr);
            var tree = ores.Get<TreeView>("Tree");

            tree.ItemDrag += Explorer_ItemDrag;

        }

        private void Explorer_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Ensure that the node is a TreeNode and matches the type that's being dragged.
            try
            {
                TreeNode treeNode = e.Item as TreeNode;
                if (treeNode == null) return;

                INavigableItem navigable = ObjectExplorerUtils.GetNavigableItem(treeNode);
                if (navigable == null) return;

                TreeView explorerTree = (TreeView)sender;

                // The node is built before the draggability check, so it is created even when no
                // drag starts.
                DbExplorerNode exnode = ObjectExplorerUtils.CreateDbExplorerNode(navigable.Context);

                // Define the start of the drag-and-drop operation.
                INodeWithDrag node = e.Item as INodeWithDrag;

                // A drag starts only when the tree item implements INodeWithDrag and reports
                // CanDrag.
                if (node != null && node.CanDrag)
                {
                    // Create a new DataObject to use for the drag-and-drop operation.
                    System.Windows.DataObject dataObject = new System.Windows.DataObject();
                    // The data is stored under the full name of IDbExplorerNode, so a drop target
                    // must ask for that format to get the node back.
                    dataObject.SetData(typeof(IDbExplorerNode), exnode);

                    // Kick off the drag-and-drop operation.
                    explorerTree.DoDragDrop(dataObject, DragDropEffects.Copy);
                }
            }
            catch
            {
                throw;
            }
        }
	}
}
