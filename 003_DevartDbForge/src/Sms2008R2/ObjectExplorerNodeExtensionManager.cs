/*
 * Replaces the icons of Object Explorer tree nodes with images from registered node extensions,
 * matching each node to an extension by URN, and restores the original icon when an extension is
 * removed. The constructor reaches into host internals by reflection to hook tree expansion and
 * the explorer's items-refreshed event. Expanding a top-level node records the tree's hierarchies
 * and subscribes to the end of their asynchronous updates, which triggers repainting. Extension
 * images are appended to the tree's ImageList once, and their indexes are cached. BeginUpdate and
 * EndUpdate batch changes, and ObjectExplorerUtils derives server, database and credential details
 * from a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System.Runtime.InteropServices;
using System.Drawing;
using Devart.Shell;
using Devart.DbForge.SqlServer.AddIn;

namespace Devart.DbForge.Sms2008R2
{
    class ObjectExplorerNodeExtensionManager : IObjectExplorerNodeExtensionManager
    {
        /// <summary>
        /// Holds per-extension state. Deleted marks an entry whose nodes must get their original
        /// icon back before the entry is purged. OriginalImage is the node's icon index before the
        /// first swap.
        /// </summary>
        class NodeExtensionInfo
        {
            public NodeExtensionInfo(INodeExtension extension)
            {
                NodeExtension = extension;
                // A value of -1 means no original icon has been recorded yet; SetNodeImage records
                // one on first use.
                OriginalImage = -1;
            }

            public bool Deleted { get; set; }
            public INodeExtension NodeExtension { get; private set; }

            public int OriginalImage { get; set; }
        }

        public ObjectExplorerNodeExtensionManager(IIocContainer container)
        {
            treeView = container.Resolve<IObjectExplorerHelper>().GetObjectExplorerTree();
            // Hierarchies are only discovered when the tree expands, so nothing is repainted until
            // a top-level node has been expanded once.
            treeView.AfterExpand += new TreeViewEventHandler(treeView_AfterExpand);

            // Obtains the Object Explorer service as a raw COM pointer from the DTE's OLE service
            // provider. The pointer is released once the managed wrapper holds its own reference.
            IntPtr pUnk;
            Guid guid = typeof(IObjectExplorerService).GUID;
            ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)Devart.DbForge.Vs.ServicesSupplier.Dte).QueryService(ref guid, ref guid, out pUnk);
            IObjectExplorerService service = Marshal.GetObjectForIUnknown(pUnk) as IObjectExplorerService;
            Marshal.Release(pUnk);

            Assembly sdk = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.GetAssembly("Microsoft.SqlServer.Management.SDK.SqlStudio", false);
            // The context service type lives in an SDK assembly loaded by name, so the type is
            // resolved at runtime; passing true makes GetType throw if the type is absent.
            Type cntxServiceType = sdk.GetType("Microsoft.SqlServer.Management.IContextService", true);
            object cntx = ((System.IServiceProvider)service).GetService(cntxServiceType);
            // The ObjectExplorerContext member of the context service supplies the ItemsRefreshed
            // event, which repaints nodes the explorer has refreshed.
            INavigationContextProvider ncsp = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<INavigationContextProvider>(cntx, "ObjectExplorerContext");
            ncsp.ItemsRefreshed.Event += new NodesChangedEventHandler(ItemsRefreshedEvent);
        }

        /// <summary>
        /// Holds the hierarchies seen at the last top-level expand, in the tree's enumeration
        /// order, each subscribed to EndAsynchronousUpdate.
        /// </summary>
        private List<IExplorerHierarchy> hierarchies = new List<IExplorerHierarchy>();
        private List<NodeExtensionInfo> extensions = new List<NodeExtensionInfo>(20);
        /// <summary>
        /// Maps each extension image to its index in the tree's ImageList. Keys are the Image
        /// objects themselves, so a new Image instance gets its own slot even if it looks the same.
        /// </summary>
        private Dictionary<Image, int> imageMap = new Dictionary<Image, int>();
        private TreeView treeView;
        /// <summary>
        /// Set whenever the extension list changes, so that PatchImages runs before nodes are next
        /// painted.
        /// </summary>
        private bool needPatchImages = false;

        public void AddExtension(INodeExtension extension)
        {
            // Duplicates are not checked, so adding the same extension twice keeps two entries.
            extensions.Add(new NodeExtensionInfo(extension));

            // The image is added to the ImageList by ProcessNodes, before any node is given it.
            needPatchImages = true;
            ProcessNodes();
        }

        public void RemoveExtension(INodeExtension extension)
        {
            // Entries marked earlier by Clear or RemoveExtension and not purged yet stay marked.
            extensions.ForEach(nodeExtensionInfo => nodeExtensionInfo.Deleted |= (ReferenceEquals(nodeExtensionInfo.NodeExtension, extension)));

            ProcessNodes();
            needPatchImages = true;
        }

        public INodeExtension FindExtension(string urn)
        {
            // Returns the first entry with that URN, including one marked deleted but not yet
            // purged, which happens while an update is open; returns null if there is none.
            NodeExtensionInfo extensionInfo = extensions.Find(nodeExtensionInfo => nodeExtensionInfo.NodeExtension.Urn == urn);
            return extensionInfo != null ? extensionInfo.NodeExtension : null;
        }

        public void Clear()
        {
            foreach (NodeExtensionInfo extension in extensions)
                extension.Deleted = true;

            ProcessNodes();
            needPatchImages = true;
        }

        /// <summary>
        /// Tracks the nesting depth of BeginUpdate calls. While it is above zero, the parameterless
        /// ProcessNodes returns at once, so marked entries stay in the list.
        /// </summary>
        private int updateCounter;
        public void BeginUpdate()
        {
            updateCounter++;
        }

        public void EndUpdate()
        {
            updateCounter--;
            // Only the outermost EndUpdate patches images and repaints; each EndUpdate must pair
            // with an earlier BeginUpdate.
            if (updateCounter == 0)
            {
                PatchImages();
                ProcessNodes();
            }
        }

        private void treeView_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
        }

        private void ItemsRefreshedEvent(object sender, NodesChangedEventArgs args)
        {
            object source;
            // Handles each changed node whose context equals a live extension's URN. Its navigable
            // item is reached through the private source member, and the repaint is posted to the
            // tree's UI thread.
            foreach (INavigationContext node in args.ChangedNodes)
            {
                foreach (NodeExtensionInfo extensionInfo in extensions)
                {
                    if (!extensionInfo.Deleted && extensionInfo.NodeExtension.Urn == node.Context)
                    {
                        source = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<object>(node, "source");
                        INavigableItem navigationNode = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<INavigableItem>(source, "NavigableItem");
                        treeView.BeginInvoke(new Action(() => SetNodeImage(navigationNode, extensionInfo)));
                    }
                }
            }
        }

        private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Only expanding a root-level node refreshes the recorded hierarchies.
            if (e.Node.Level != 0)
                return;

            if (needPatchImages)
                PatchImages();

            // Reads the tree's private hierarchies dictionary. When it differs from the recorded
            // list, the handler is moved from the old hierarchies to the current ones, so each
            // hierarchy is subscribed exactly once.
            var treeHierarchies = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<Dictionary<string, IExplorerHierarchy>>(sender, "hierarchies");
            if (HierarchiesChanged(treeHierarchies, hierarchies))
            {
                foreach (IExplorerHierarchy hierarchy in hierarchies)
                    hierarchy.EndAsynchronousUpdate -= new EventHandler(EndAsynchronousUpdate);

                hierarchies.Clear();
                foreach (IExplorerHierarchy hierarchy in treeHierarchies.Values)
                {
                    hierarchies.Add(hierarchy);
                    hierarchy.EndAsynchronousUpdate += new EventHandler(EndAsynchronousUpdate);
                }
            }
        }

        /// <summary>
        /// Compares the count first, then compares hierarchies by reference, position by position,
        /// in the dictionary's enumeration order. For example, the same two hierarchies in swapped
        /// order count as changed.
        /// </summary>
        private bool HierarchiesChanged(Dictionary<string, IExplorerHierarchy> treeHierarchies, List<IExplorerHierarchy> hierarchies)
        {
            if (treeHierarchies.Count != hierarchies.Count)
                return true;

            int index = 0;
            foreach (IExplorerHierarchy hierarchy in treeHierarchies.Values)
            {
                if (!ReferenceEquals(hierarchy, hierarchies[index++]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Appends each image not yet in imageMap to the ImageList and records its index as Count -
        /// 1; with 40 images already present, a new one gets index 40. Images of removed extensions
        /// are never taken out.
        /// </summary>
        private void PatchImages()
        {
            foreach (NodeExtensionInfo extension in extensions)
            {
                if (!imageMap.ContainsKey(extension.NodeExtension.Image))
                {
                    treeView.ImageList.Images.Add(extension.NodeExtension.Image);
                    imageMap[extension.NodeExtension.Image] = treeView.ImageList.Images.Count - 1;
                }
            }

            needPatchImages = false;
        }

        private void EndAsynchronousUpdate(object sender, EventArgs e)
        {
            // Raised by a hierarchy when its asynchronous load ends; the repaint of that hierarchy
            // is posted to the UI thread.
            treeView.BeginInvoke(new Action(() => ProcessNodes((IExplorerHierarchy)sender)));
        }

        private INodeInformation GetNodeInformation(TreeNode node)
        {
            var sp = node as System.IServiceProvider;
            if (sp != null)
                return sp.GetService(typeof(INodeInformation)) as INodeInformation;

            return null;
        }

        private void ProcessNodes()
        {
            // Repaints every recorded hierarchy, but is skipped entirely while an update is open.
            if (updateCounter > 0)
                return;
            foreach (IExplorerHierarchy hierarchy in hierarchies)
                ProcessNodes(hierarchy);

            // Deleted entries are purged only after the nodes of every hierarchy have been given
            // back their original icons.
            extensions.RemoveAll(p => p.Deleted);
        }

        private void ProcessNodes(IExplorerHierarchy hierarchy)
        {
            // With no extensions there is nothing to repaint, and images are not patched either.
            if (extensions.Count == 0)
                return;
            if (needPatchImages)
                PatchImages();

            // Looks up the host's NotifyHandler type in the tree control's assembly and reads its
            // ItemChangedHandler member. That member is used to search each hierarchy for
            // extension URNs.
            Type type = treeView.GetType().Assembly.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.NotifyHandler");
            object notifyHandler = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<object>(type, "ItemChangedHandler");

            foreach (NodeExtensionInfo extensionInfo in extensions)
                SetNodeImage(notifyHandler, (TreeNode)hierarchy.Root, extensionInfo);
        }

        private void SetNodeImage(object notifyHandler, TreeNode rootNode, NodeExtensionInfo extensionInfo)
        {
            
            // FindItem searches from the root's navigable item for the extension's URN. A null
            // result means the node was not found, and the entry is skipped for this hierarchy.
            INavigableItem navigationNode = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Invoke<INavigableItem>(notifyHandler, "FindItem", new object[] { ObjectExplorerUtils.GetNavigableItem(rootNode), extensionInfo.NodeExtension.Urn });
            if (navigationNode == null)
                return;

            SetNodeImage(navigationNode, extensionInfo);
        }

        private void SetNodeImage(INavigableItem item, NodeExtensionInfo extensionInfo)
        {
            
            // The item's Tag is expected to hold a weak reference to its TreeNode; a missing or
            // collected node is left alone.
            var weakReference = item.Tag as WeakReference;
            if (weakReference != null && weakReference.IsAlive)
            {
                TreeNode node = (TreeNode)weakReference.Target;

                // Only the first icon seen is kept as the one to restore, so repeated swaps do not
                // overwrite it. A deleted entry sets both normal and selected icon back to it,
                // while a live one uses its index from imageMap.
                if (extensionInfo.OriginalImage < 0)
                    extensionInfo.OriginalImage = node.ImageIndex;
                node.SelectedImageIndex = node.ImageIndex = extensionInfo.Deleted
                    ? extensionInfo.OriginalImage
                    : imageMap[extensionInfo.NodeExtension.Image];
            }
        }
    }

    /// <summary>
    /// Reads Object Explorer node internals and connection details by reflection; each catch only
    /// rethrows, so every error reaches the caller unchanged.
    /// </summary>
    static class ObjectExplorerUtils
    {
        public static INavigableItem GetNavigableItem(TreeNode node)
        {
            try
            {
                // Only the host's ExplorerHierarchyNode type carries a containedItem; any other
                // node yields null.
                if (node.GetType().FullName == "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.ExplorerHierarchyNode")
                    return Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<INavigableItem>(node, "containedItem");
                else
                    return null;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Builds a DbExplorerNode from a node's information. The result is filled only as far as
        /// the path reaches a server, then a database, and a database node gets user credentials
        /// unless integrated security is used.
        /// </summary>
        public static DbExplorerNode CreateDbExplorerNode(INodeInformation nodeInfo)
        {
            try
            {
                //Store activation path
                Stack<INodeInformation> activationPath = new Stack<INodeInformation>();
                INodeInformation pathNode;
                string context;
                string prevContext = String.Empty;

                // Walks from the node to the root, pushing a node only when its context differs
                // from the last pushed one, so the stack's top is the root-most context. For
                // example, contexts S, S/D, S/D, S/D/T from root to leaf push three nodes, with S
                // on top.
                for (pathNode = nodeInfo; pathNode != null; pathNode = pathNode.Parent)
                {
                    context = pathNode.Context;
                    if (context != prevContext)
                    {
                        activationPath.Push(pathNode);
                        prevContext = context;
                    }
                }

                string conStr = GetConnectionString(nodeInfo);

                //step 0. Validate path, there must be at least database (transient node)
                if (activationPath.Count < 2)
                    return new DbExplorerNode { ConnectionString = conStr };

                //step 1. Get server name 
                INodeInformation node = activationPath.Pop();
                // GetNodeType parses the context as an Sfc Urn, and the root must have the type
                // Server. The root's Name becomes InstanceName, while ServerName comes from its
                // connection.
                string context1 = node.Context;
                string nodeContext = GetNodeType(context1);
                if (nodeContext != "Server")
                    return new DbExplorerNode { ConnectionString = conStr };

                string instanceName = node.Name;
                string serverName = GetServerName(node);

                //step 2. Get database name
                node = activationPath.Pop(); //database
                string context2 = node.Context;
                nodeContext = GetNodeType(context2);
                if (nodeContext != "Database")
                    return new DbExplorerNode { ConnectionString = conStr, InstanceName = instanceName, ServerName = serverName, IsDatabaseNode = false };

                string databaseName = node.Name;
                // Checks the type of the starting node itself, not the popped database level.
                nodeContext = GetNodeType(nodeInfo.Context);

                // The node is a database node only if it is a database and its parent is not.
                if (nodeContext != "Database" || GetNodeType(nodeInfo.Parent.Context) == "Database")
                    return new DbExplorerNode { ConnectionString = conStr, InstanceName = instanceName, ServerName = serverName, DatabaseName = databaseName, IsDatabaseNode = false };

                // With integrated security, no user name or password is read from the connection.
                if (IsIntegratedSecurity(nodeInfo))
                {
                    return new DbExplorerNode
                        {ConnectionString = conStr, InstanceName = instanceName, ServerName = serverName, DatabaseName = databaseName, IsDatabaseNode = true};
                    
                }

                //step 3. Get User and Password
                string user, password;
                GetUserPassword(nodeInfo, out user, out password);

                return new DbExplorerNode
                {
                    ConnectionString = conStr,
                    InstanceName = instanceName,
                    DatabaseName = databaseName,
                    ServerName = serverName,
                    User = user,
                    Password = password,
                    IsDatabaseNode = true
                };
            }
            catch
            {
                throw;
            }
            
        }

        /// <summary>
        /// Creates the Sfc Urn type by reflection from the context string and returns its Type
        /// property.
        /// </summary>
        static string GetNodeType(string context)
        {
            try
            {
                Type refType = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.CreateType(
                        "Microsoft.SqlServer.Management.Sdk.Sfc",
                        "Microsoft.SqlServer.Management.Sdk.Sfc.Urn"
                        );
                object refObj = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.CreateInstance(refType, context);
                return Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<string>(refObj, "Type");
            }
            catch
            {
                throw;
            }
            

        }

        /// <summary>
        /// Like the helpers after it, reads one named member of the node's Connection object by
        /// reflection.
        /// </summary>
        static string GetServerName(INodeInformation nodeInfo)
        {
            try
            {
                
                object connection = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<object>(nodeInfo, "Connection");
                return Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<string>(connection, "ServerName");
            }
            catch
            {
                throw;
            }
        }

        static string GetConnectionString(INodeInformation nodeInfo)
        {
            try
            {

                object connection = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<object>(nodeInfo, "Connection");
                return Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<string>(connection, "ConnectionString");
            }
            catch
            {
                throw;
            }
        }

        static bool IsIntegratedSecurity(INodeInformation nodeInfo)
        {
            try
            {
                object connection = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<object>(nodeInfo, "Connection");
                return Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<bool>(connection, "UseIntegratedSecurity");
            }
            catch
            {
                throw;
            }
        }

        static void GetUserPassword(INodeInformation nodeInfo, out string user, out string password)
        {
            try
            {
                object connection = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<object>(nodeInfo, "Connection");
                user = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<string>(connection, "UserName");
                password = Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.Get<string>(connection, "Password");
            }
            catch
            {
                throw;
            }
        }
    }
}
