/*
 * Gives the add-in access to Object Explorer. The service is fetched from the DTE in the
 * constructor. GetSelectedNode turns the first selected node into a DbExplorerNode.
 * GetObjectExplorerTree fetches the service again, replaces the stored reference, and returns the
 * explorer's tree control.
 */
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.Vs;
using Devart.Shell;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Devart.DbForge.Sms2008R2
{
    class ObjectExplorerHelper : IObjectExplorerHelper
    {
        IObjectExplorerService explorerService;

        public ObjectExplorerHelper()
        {
            Guid guid = typeof(IObjectExplorerService).GUID;
            IntPtr ptr;

            ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)ServicesSupplier.Dte).QueryService(ref guid, ref guid, out ptr);
            explorerService = Marshal.GetObjectForIUnknown(ptr) as IObjectExplorerService;
            Marshal.Release(ptr);
        }


        #region IObjectExplorerHelper Members

        /// <summary>
        /// Returns null when the service could not be obtained or nothing is selected. With several
        /// nodes selected, only the first is used.
        /// </summary>
        public IDbExplorerNode GetSelectedNode()
        {
            if (explorerService == null)
                return null;

            int nodesCount;

            INodeInformation[] nodes;
            explorerService.GetSelectedNodes(out nodesCount, out nodes);

            DbExplorerNode node = null;
            if (nodesCount >= 1)
            {
                node = ObjectExplorerUtils.CreateDbExplorerNode(nodes[0]);
            }  

            return node;
        }

        public TreeView GetObjectExplorerTree()
        {
            Guid guid = typeof(IObjectExplorerService).GUID;
            IntPtr ptr;

            ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)ServicesSupplier.Dte).QueryService(ref guid, ref guid, out ptr);
            // Overwrites the stored service, so later GetSelectedNode calls use this newer
            // reference.
            explorerService = Marshal.GetObjectForIUnknown(ptr) as IObjectExplorerService;
            Marshal.Release(ptr);

            TreeView tree = explorerService.Get<TreeView>("Tree");
            return tree;
        }

        #endregion
    }
}
