using Devart.DbForge.MSSMS.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using Devart.Shell.Utils;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Devart.DbForge.Sms2008R2
{
    /// <summary>
    /// Implements INavigable interface to allow navigation over Object Explorer tree.
    /// </summary>
    class ObjectExplorerNavigable : AsyncUIOperation, INavigable, INavigableObjectExplorerEvents
    {
        /// <summary>
        /// Signalled by UpdateFinished on the explorer's event thread and waited on by
        /// CheckNodeDescribed after an Expand; auto-reset so each wait consumes one signal.
        /// </summary>
        AutoResetEvent expandedWaitHandler = new AutoResetEvent(false);

        INavigableObjectExplorer objectExplorer;

        /// <summary>
        /// Represents the NavigationRoot.ServerDbObject node.
        /// </summary>
        IExplorerNavigationPath rootPathNode;

        /// <summary>
        /// Represents the root hierarchy node (i.e. in Object Explorer's hierarchy Server[@name='servername']).
        /// </summary>
        INavigationNode rootHierarchyNode;

        /// <summary>
        /// Represents the selected node in Object Explorer.
        /// </summary>
        INavigationNode selectedHierarchyNode;

        /// <summary>
        /// Represents the callback to be invoked after operation is completed.
        /// </summary>
        EventHandler<NavigationResultEventArgs> completedCallback;

        /// <summary>
        /// Cookie returned by Advise in Navigate; OnDoneOperation passes it to Unadvise so events
        /// stop once navigation ends.
        /// </summary>
        uint objectExplorerEventsCookie;

        public ObjectExplorerNavigable(INavigableObjectExplorer objectExplorer)
        {
            this.objectExplorer = objectExplorer;
            Done += OnDoneOperation;
        }

        /// <summary>
        /// Runs when the async operation completes, cancelled or not. Explorer is re-enabled first
        /// because Navigate disabled it before starting.
        /// </summary>
        void OnDoneOperation(object sender, AsyncOperationEventArgs e)
        {
            objectExplorer.Enabled = true;

            // A null selected node means no path matched, so nothing is selected and the callback
            // reports Error.
            if (selectedHierarchyNode != null)
            {
                selectedHierarchyNode.Select();
                objectExplorer.ActivateWindow();
            }

            if (completedCallback != null)
                completedCallback(this, new NavigationResultEventArgs(new NavigationResult((selectedHierarchyNode != null) ? NavigationStatus.Success : NavigationStatus.Error)));

            // Callback is cleared after use so a later Navigate cannot invoke a stale handler.
            objectExplorer.Unadvise(objectExplorerEventsCookie);
            completedCallback = null;
        }

        /// <summary>
        /// Converts NavigationPath from interface NavigationPath method parameter to our inner ExplorerNavigationPath class tree
        /// </summary>
        /// <param name="path">Navigation path to convert</param>
        /// <returns>Inner representation of navigation path tree or null if such conversion is for some reason is impossible.</returns>
        IExplorerNavigationPath GetExplorerPath(NavigationPath path)
        {
            // Returns null for a null path; the recursion copies every branch of NextPathes, so
            // the copy keeps the same tree shape.
            IExplorerNavigationPath explorerPath = null;

            if (path != null)
            {
                explorerPath = new ExplorerNavigationPath();
                explorerPath.PathValue = path.PathValue;
                explorerPath.PathType = path.PathType;
                explorerPath.IsRegexp = path.IsRegexp;

                // recursively copy next paths.
                foreach (NavigationPath nextPath in path.NextPathes)
                {
                    IExplorerNavigationPath explorerNextPath = GetExplorerPath(nextPath);
                    explorerPath.AddNextPath(explorerNextPath);
                }
            }

            return explorerPath;
        }

        #region INavigable Members

        public bool IsPathSupported(NavigationPath path)
        {
            // Only the server/database object root is handled; any other root path type is
            // refused.
            return ("NavigationRoot.ServerDbObject" == path.PathValue.ToString());
        }

        public NavigationResult Navigate(NavigationPath path, EventHandler<NavigationResultEventArgs> navigationCompletedAsyncCallback)
        {
            // if operation is already started then we can't start another one. return immediately.
            if (!IsDone)
                return new NavigationResult(NavigationStatus.UnhandledException);

            // Reset so a previous navigation into system databases does not affect matching here.
            objectExplorer.SystemObjectMode = false;

            // prepare data to navigate       
            this.completedCallback = navigationCompletedAsyncCallback;
            selectedHierarchyNode = null;
            // The root element itself is skipped; the tree starts from its first next path, which
            // identifies the server.
            rootPathNode = GetExplorerPath(path.NextPath);
            rootHierarchyNode = objectExplorer.GetRootNode(rootPathNode);

            // if root node (i.e. "Server[@name='ServerName']") is not found then navigation is impossible (for example, Server Explorer is opened and no SQL servers are registered in it).
            if (rootHierarchyNode == null)
            {
                return new NavigationResult(NavigationStatus.Error, string.Format("There is no connection in {0} that corresponds to the current document connection.", objectExplorer.Name));
            }

            //activate SOO
            objectExplorer.ActivateWindow();

            // I don't know why it must be so, but sometimes Object Explorer throws an exception when we try to navigate into our tree while Object Explorer is not enabled (and activated by us).
            objectExplorer.Enabled = false;

            // Must be advised before Start so UpdateFinished signals from expansions done by the
            // worker are received.
            objectExplorer.Advise(this, out objectExplorerEventsCookie);

            // start operation
            Start(false);
            // Result arrives later through the callback; this value only says the operation is
            // running.
            return new NavigationResult(NavigationStatus.OperationNotComplete);
        }

        #endregion

        #region AsyncUIOperation

        // delegates used to switch to UI thread to access Object Explorer UI
        private delegate bool DesribeChildrenDelegate(INavigationNode node);
        /// <summary>
        /// Worker code runs off the UI thread, so every Object Explorer access goes through
        /// Target.Invoke with these delegates.
        /// </summary>
        private delegate void EndNavigationDelegate();
        private delegate INavigationNode HierarchyNodesIterator(INavigationNode root, Predicate<INavigationNode> predicate);

        /// <summary>
        /// A root path with no children means the server node itself is the target.
        /// </summary>
        protected override void DoWork()
        {
            if (rootPathNode.GetPathesCount() > 0)
            {
                NavigateSubPath(rootHierarchyNode, rootPathNode);
            }
            else
            {
                //is root node - server[@name='server']
                selectedHierarchyNode = rootHierarchyNode;
            }
        }

        /// <summary>
        /// Find child path node and proceed navigation over subpath.
        /// </summary>
        /// <param name="hierarchyNode">Parent hierarchy node</param>
        /// <param name="pathNode">Path node</param>
        /// <param name="compareAltName">If specified then when comparing Name property use AltName instead.</param>
        /// <returns>True when currently found node is end node (or when it is impossible to navigate more) and selectedHierarchyNode is found.</returns>
        private bool NavigateSubPath(INavigationNode hierarchyNode, IExplorerNavigationPath pathNode, bool compareAltName = false)
        {
            // Depth-first search: each child path is tried in order and the first branch that
            // reaches an end node wins.
            bool pathFound = false;

            for (int i = 0; i < pathNode.GetPathesCount(); i++)
            {
                IExplorerNavigationPath nextPathNode = pathNode.GetNextPath(i);
                bool isTypeNodeType = nextPathNode.PathType == "PathObjectType";

                // Cancellation is checked before each step that may touch the UI or wait on an
                // expand.
                if (CancelRequested)
                    return false;
                
                if (isTypeNodeType)
                {                              
                    // Conversion may rewrite the path tree under pathNode, so the next path is
                    // re-read at the same index afterwards.
                    if (objectExplorer.ConvertTypeNodeToObjectExplorerStructure(pathNode, nextPathNode))
                    {
                        // PathType = "PathObjectType"
                        isTypeNodeType = false;
                    }
                    //update our tree
                    nextPathNode = pathNode.GetNextPath(i);
                }

                if (CancelRequested)
                    return false;

                // Once a folder requiring AltName comparison was passed, all deeper levels compare
                // by Name rather than DisplayText.
                INavigationNode child = FindHierarchyNode(hierarchyNode, nextPathNode, compareAltName? true: isTypeNodeType);             

                if (child != null)
                {
                    // we have to check if found node is some of standard system folders and also add missing nodes.
                    if (isTypeNodeType)
                    {                                       
                        // Inserts the missing folder path nodes now, before recursing, so the
                        // recursion can walk through them.
                        AddSystemFolderNodesToNavigationTree(child, nextPathNode);
                        // use next path to show that PathNodeType will be compared against AltName value in FindHierarchyNode when we iterate over path nodes recursively
                        compareAltName = NeedCompareAltNameForNextPath(nextPathNode);
                    }
                    // Entering Databases or SystemDatabases switches the explorer mode so later
                    // lookups see the right set of objects.
                    if (child.Name == "Databases")
                    {
                        objectExplorer.SystemObjectMode = false;
                    }
                    else if (child.Name == "SystemDatabases")
                    {
                        objectExplorer.SystemObjectMode = true;
                    }

                    if (nextPathNode.NextPath == null)
                    {
                        // we are in the end node of navigation chain - found it. We can select it.
                        selectedHierarchyNode = child;
                        pathFound = true;
                        break;
                    }
                    else
                    {
                        // we have to continue navigation (there are more levels below this one)
                        if (NavigateSubPath(child, nextPathNode, compareAltName))
                        {
                            pathFound = true;
                            break;
                        }
                    }
                }
            }

            return pathFound;
        }

        /// <summary>
        /// Finds hierarchy node corresponding to a given navigation path node.
        /// </summary>
        /// <param name="root">Root node to start checking from.</param>
        /// <param name="node">Navigation path node</param>
        /// <param name="compareAltName">If true use AltName property instead of Name (used for folders above 'alternate names for differentiation')</param>
        /// <returns></returns>
        private INavigationNode FindHierarchyNode(INavigationNode root, IExplorerNavigationPath node, bool compareAltName)
        {
            // Children must be loaded before iterating them, otherwise the nested hierarchy may be
            // empty.
            CheckNodeDescribed(root);

            // switch to UI for Object Explorer access
            INavigationNode result = (INavigationNode)Target.Invoke(new HierarchyNodesIterator(HierachyNodeChildrenIterator),
                                                                    new object[] {root, new Predicate<INavigationNode>((candidate) => CompareNodes(candidate, node, compareAltName))});

            return result;
        }

        /// <summary>
        /// Iterates over hierarchy node children and applies 'predicate' to each hierarchy node.
        /// </summary>
        /// <param name="node">Root node.</param>
        /// <param name="predicate">Predicate.</param>
        /// <returns>First node satisfying 'predicate' or null if not found.</returns>
        private INavigationNode HierachyNodeChildrenIterator(INavigationNode node, Predicate<INavigationNode> predicate)
        {
            // Returns null for a node with no children or no match.
            INavigationHierarchy hierarchy = node.NestedHierarchy;
            for (int i = 0; i < hierarchy.NodesCount; i++)
            {
                INavigationNode childNode = hierarchy.GetNode(i);
                if (predicate(childNode))
                    return childNode;
            }
            return null;
        }

        /// <summary>
        /// Add system folder nodes (Databases, System Databases, Tables, Views etc) to explorer's navigation tree, if they are missing. 
        /// These system folders aren't displayed by default in the explorer tree, but navigation process requires that those folders were present in tree.
        /// </summary>
        /// <param name="hierarchyNode"></param>
        /// <param name="node"></param>
        private void AddSystemFolderNodesToNavigationTree(INavigationNode hierarchyNode, IExplorerNavigationPath node)
        {
            // Expands first so the child list reflects what the explorer actually shows.
            CheckNodeDescribed(hierarchyNode);

            Predicate<INavigationNode> OnExpandHierarchyNode = (child) =>
             {
                 //we need add a new item in navigate path only if the obId was present in navigated path
                 if (objectExplorer.NeedExpandSearchToFolder(node, child))
                 {
                     // A folder path is added only when the next path is not already a
                     // PathObjectType matching this child, avoiding a duplicate level.
                     if (!((node.NextPath != null) && (node.NextPath.PathType == "PathObjectType") && (CompareNodes(child, node.NextPath, false))))
                     {
                         ExplorerNavigationPath pathte = new ExplorerNavigationPath();
                         pathte.PathValue = child.Name;
                         pathte.PathType = "PathObjectType";
                         // The new folder node adopts the original next path, so it is spliced in
                         // between node and its child.
                         pathte.NextPath = node.NextPath;
                         node.AddNextPath(pathte);
                     }
                 }
                 // Always false so every child is visited; the iterator is used here only for its
                 // side effects.
                 return false;
             };

            // switch to UI for object explorer access
            Target.Invoke(new HierarchyNodesIterator(HierachyNodeChildrenIterator),
                          new object[] { hierarchyNode, OnExpandHierarchyNode });
        }

        /// <summary>
        /// Check if given hierarchy node has been already described. If it is not then call HierarchyNode.Describe().
        /// Call Describe() in UI thread because it might fire explorer events (UpdateFinished), so we have to explicitly wait for UpdateFinished event to be fired.
        /// </summary>
        /// <param name="node"></param>
        private void CheckNodeDescribed(INavigationNode node)
        {
            // Expand runs on the UI thread; when it reports true, the worker blocks until
            // UpdateFinished or NodeExpandTimeout, whichever comes first.
            if (!node.Expanded)
            {
                // switch to UI thread
                bool ret = (bool)Target.Invoke(new DesribeChildrenDelegate(n => n.Expand()),
                                        new object[] { node });

                if (ret)
                    expandedWaitHandler.WaitOne(objectExplorer.NodeExpandTimeout);
            }
        }

        /// <summary>
        /// Compares INavigationNode with INavigationPath. 
        /// </summary>
        /// <param name="hierarchyNode"></param>
        /// <param name="navigationNode"></param>
        /// <returns></returns>
        static bool CompareNodes(INavigationNode hierarchyNode, IExplorerNavigationPath navigationNode, bool compareAltName)
        {
            // Name when compareAltName is set, otherwise the visible DisplayText.
            string hierarchyNodeName = compareAltName ? hierarchyNode.Name : hierarchyNode.DisplayText;

            // Plain values match case-insensitively as whole strings; regex values match anywhere
            // in the name unless anchored.
            if (!navigationNode.IsRegexp)
                return string.Compare(hierarchyNodeName, navigationNode.PathValue.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0;
            else
            {
                Match itemMatch = Regex.Match(hierarchyNodeName, navigationNode.PathValue.ToString(), RegexOptions.IgnoreCase);
                return itemMatch.Success;
            }
        }

        /// <summary>
        /// Folders whose children are matched by Name rather than DisplayText at the next level.
        /// </summary>
        static bool NeedCompareAltNameForNextPath(IExplorerNavigationPath node)
        {
            string path = node.PathValue.ToString();
            return (path == "Columns") ||
                   (path == "Parameters") ||
                   (path == "StoredProcedureParameters") ||
                   (path == "StoredFunctionParameters") ||
                   (path == "UserDefinedDataTypes") ||
                    (path == "Databases") ||
                   (path == "Indexes");
        }

        #endregion

        #region INavigableObjectExplorerEvents Members

        public void UpdateFinished()
        {
            try
            {
                // Wakes CheckNodeDescribed; exceptions are handed to ServiceManager so they do not
                // escape into the explorer's event source.
                expandedWaitHandler.Set();
            }
            catch (Exception e)
            {
                ServiceManager.HandleException(this, e);
            }
        }

        #endregion
    }
}
