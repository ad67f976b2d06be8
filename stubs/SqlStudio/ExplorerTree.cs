// Stand-in for the Object Explorer of SQL Server Management Studio: servers, databases, folders and
// objects read from servers.xml, shaped the way the add-in reads them (by interface and by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>
    /// The explorer's tree; one hierarchy per server.
    /// </summary>
    public class ObjectExplorerTree : TreeView
    {
        internal const int ServerImage = 0, FolderImage = 1, ObjectImage = 2;

        private Dictionary<string, IExplorerHierarchy> hierarchies = new Dictionary<string, IExplorerHierarchy>();

        public ObjectExplorerTree()
        {
            ImageList = new ImageList();
            for (int i = 0; i <= ObjectImage; i++)
                ImageList.Images.Add(new Bitmap(16, 16));
            HideSelection = false;
        }

        internal NavigationContextProvider NavigationContext { get; set; }

        /// <summary>
        /// Adds the servers of a settings file: &lt;server name user password connectTimeout&gt; holding
        /// &lt;database&gt; elements with &lt;table&gt;, &lt;procedure&gt; and &lt;function&gt; (schema, name).
        /// </summary>
        public void Load(XElement servers)
        {
            foreach (XElement server in servers.Elements("server"))
            {
                string name = (string)server.Attribute("name");
                SqlConnectionInfo connection = new SqlConnectionInfo(name);
                connection.UseIntegratedSecurity = server.Attribute("user") == null;
                if (!connection.UseIntegratedSecurity)
                {
                    connection.UserName = (string)server.Attribute("user");
                    connection.Password = (string)server.Attribute("password");
                }
                connection.ConnectionTimeout = (int?)server.Attribute("connectTimeout") ?? 2;

                NodeInformation info = new NodeInformation(Urn("Server", name), name, null, connection);
                ExplorerHierarchyNode node = new ExplorerHierarchyNode(info, name, name, ServerImage, false, () => ServerChildren(server, info));
                ExplorerHierarchy hierarchy = new ExplorerHierarchy(node);
                node.Hierarchy = hierarchy;
                hierarchies[name] = hierarchy;
                Nodes.Add(node);
            }
        }

        static IEnumerable<ExplorerHierarchyNode> ServerChildren(XElement server, NodeInformation serverInfo)
        {
            yield return Folder(serverInfo, "Databases", "Databases", () => server.Elements("database").Select(database =>
            {
                string name = (string)database.Attribute("name");
                NodeInformation info = new NodeInformation(serverInfo.Context + "/" + Urn("Database", name), name, serverInfo, serverInfo.Connection);
                return new ExplorerHierarchyNode(info, name, name, ObjectImage, false, () => DatabaseChildren(database, info));
            }));
        }

        static IEnumerable<ExplorerHierarchyNode> DatabaseChildren(XElement database, NodeInformation databaseInfo)
        {
            yield return Folder(databaseInfo, "Tables", "UserTables", () => Objects(database, "table", "Table", databaseInfo));
            yield return Folder(databaseInfo, "Programmability", "UserProgrammability", () => new[]
            {
                Folder(databaseInfo, "Stored Procedures", "StoredProcedures", () => Objects(database, "procedure", "StoredProcedure", databaseInfo)),
                Folder(databaseInfo, "Functions", "UsrDbFunctions", () => Objects(database, "function", "UserDefinedFunction", databaseInfo))
            });
        }

        static IEnumerable<ExplorerHierarchyNode> Objects(XElement database, string element, string type, NodeInformation databaseInfo)
        {
            return database.Elements(element).Select(item =>
            {
                string name = (string)item.Attribute("name");
                string schema = (string)item.Attribute("schema") ?? "dbo";
                string context = string.Format("{0}/{1}[@Name='{2}' and @Schema='{3}']", databaseInfo.Context, type, Escape(name), Escape(schema));
                NodeInformation info = new NodeInformation(context, name, databaseInfo, databaseInfo.Connection);
                return new ExplorerHierarchyNode(info, schema + "." + name, name, ObjectImage, false, () => Enumerable.Empty<ExplorerHierarchyNode>());
            });
        }

        /// <summary>
        /// A folder belongs to the nearest object above it: its context extends that object's, and
        /// that object is its parent.
        /// </summary>
        static ExplorerHierarchyNode Folder(NodeInformation owner, string text, string key, Func<IEnumerable<ExplorerHierarchyNode>> children)
        {
            NodeInformation info = new NodeInformation(owner.Context + "/" + Urn("Folder", key), text, owner, owner.Connection);
            info.Properties["UniqueName"] = key;
            return new ExplorerHierarchyNode(info, text, key, FolderImage, true, children);
        }

        static string Urn(string type, string name)
        {
            return string.Format("{0}[@Name='{1}']", type, Escape(name));
        }

        static string Escape(string name)
        {
            return name.Replace("'", "''");
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            ExplorerHierarchyNode node = e.Node as ExplorerHierarchyNode;
            if (node != null && !node.ChildrenEnumerated)
                node.EnumerateChildren();
            base.OnBeforeExpand(e);
        }

        internal IEnumerable<ExplorerHierarchyNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (ExplorerHierarchyNode node in nodes.OfType<ExplorerHierarchyNode>())
            {
                yield return node;
                foreach (ExplorerHierarchyNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }
    }

    /// <summary>
    /// A tree node whose children are made on the first EnumerateChildren.
    /// </summary>
    public class ExplorerHierarchyNode : TreeNode, INodeWithDrag
    {
        private NavigableItem containedItem;
        readonly Func<IEnumerable<ExplorerHierarchyNode>> children;
        readonly int defaultImage;

        internal ExplorerHierarchyNode(NodeInformation info, string text, string nodeName, int image, bool isFolder, Func<IEnumerable<ExplorerHierarchyNode>> children)
            : base(text)
        {
            containedItem = new NavigableItem(info, this, isFolder);
            NodeName = nodeName;
            this.children = children;
            defaultImage = ImageIndex = SelectedImageIndex = image;
            if (Expandable)
                Nodes.Add(new TreeNode());
        }

        public string NodeName { get; private set; }
        public bool ChildrenEnumerated { get; private set; }
        public INavigableItem NavigableItem { get { return containedItem; } }
        internal NodeInformation Information { get { return containedItem.Context; } }

        public bool Expandable
        {
            get { return children().Any(); }
        }

        public bool CanDrag
        {
            get { return !containedItem.IsFolderNode; }
        }

        public ExplorerHierarchy Hierarchy
        {
            get { return Parent == null ? hierarchy : ((ExplorerHierarchyNode)Parent).Hierarchy; }
            internal set { hierarchy = value; }
        }
        ExplorerHierarchy hierarchy;

        public void EnumerateChildren()
        {
            Nodes.Clear();
            foreach (ExplorerHierarchyNode child in children())
                Nodes.Add(child);
            ChildrenEnumerated = true;
            Hierarchy.RaiseEndAsynchronousUpdate();
        }

        /// <summary>
        /// Makes the children again and tells the navigation context which nodes changed.
        /// </summary>
        public void Refresh()
        {
            ImageIndex = SelectedImageIndex = defaultImage;
            EnumerateChildren();
            ObjectExplorerTree tree = (ObjectExplorerTree)TreeView;
            IEnumerable<ExplorerHierarchyNode> changed = new[] { this }.Concat(tree.AllNodes(Nodes));
            tree.NavigationContext.ItemsRefreshed.Raise(this, changed.Select(node => new NavigationContext(node)).ToList());
        }
    }

    class NavigableItem : INavigableItem
    {
        readonly NodeInformation context;

        public NavigableItem(NodeInformation context, TreeNode node, bool isFolder)
        {
            this.context = context;
            Tag = new WeakReference(node);
            IsFolderNode = isFolder;
        }

        public NodeInformation Context { get { return context; } }
        INodeInformation INavigableItem.Context { get { return context; } }
        public object Tag { get; private set; }
        internal bool IsFolderNode { get; private set; }
        private bool IsFolder { get { return IsFolderNode; } }
    }

    class NodeInformation : INodeInformation
    {
        readonly MenuHandler menuHandler = new MenuHandler();

        public NodeInformation(string context, string name, NodeInformation parent, SqlConnectionInfo connection)
        {
            Context = context;
            Name = name;
            Parent = parent;
            Connection = connection;
            Properties = new NodeProperties();
        }

        public string Context { get; private set; }
        public string Name { get; private set; }
        public INodeInformation Parent { get; private set; }
        public SqlConnectionInfo Connection { get; private set; }
        internal NodeProperties Properties { get; private set; }
        internal MenuHandler MenuHandler { get { return menuHandler; } }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IMenuHandler) ? menuHandler : null;
        }
    }

    class NodeProperties : IEnumerable
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name]
        {
            set { values[name] = value; }
        }

        public string Get(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }

    /// <summary>
    /// Holds the items added to a node's context menu.
    /// </summary>
    class MenuHandler : IMenuHandler
    {
        readonly List<ToolsMenuItemBase> items = new List<ToolsMenuItemBase>();

        public IList<ToolsMenuItemBase> Items { get { return items; } }

        public void AddChild(string key, ToolsMenuItemBase item)
        {
            items.Add(item);
        }
    }

    public class ExplorerHierarchy : IExplorerHierarchy
    {
        public ExplorerHierarchy(TreeNode root)
        {
            Root = root;
        }

        public event EventHandler EndAsynchronousUpdate;

        public TreeNode Root { get; private set; }

        internal void RaiseEndAsynchronousUpdate()
        {
            EventHandler handler = EndAsynchronousUpdate;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Finds the loaded node of a URN below a given item.
    /// </summary>
    class NotifyHandler
    {
        static readonly NotifyHandler ItemChangedHandler = new NotifyHandler();

        INavigableItem FindItem(INavigableItem root, string urn)
        {
            TreeNode node = (TreeNode)((WeakReference)root.Tag).Target;
            ObjectExplorerTree tree = (ObjectExplorerTree)node.TreeView;
            ExplorerHierarchyNode found = new[] { (ExplorerHierarchyNode)node }.Concat(tree.AllNodes(node.Nodes))
                .FirstOrDefault(candidate => candidate.Information.Context == urn);
            return found == null ? null : found.NavigableItem;
        }
    }

    class NavigationContext : INavigationContext
    {
        private object source;

        public NavigationContext(ExplorerHierarchyNode node)
        {
            source = node;
            Context = node.Information.Context;
        }

        public string Context { get; private set; }
    }

    class NavigationContextProvider : INavigationContextProvider
    {
        readonly NodesChangedEvent itemsRefreshed = new NodesChangedEvent();

        public NodesChangedEvent ItemsRefreshed { get { return itemsRefreshed; } }
    }

    /// <summary>
    /// Raises CurrentContextChanged when the explorer selection changes.
    /// </summary>
    class ActionContext
    {
        public event EventHandler CurrentContextChanged;

        internal void Raise()
        {
            EventHandler handler = CurrentContextChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    class ContextService : IContextService
    {
        public ContextService(ObjectExplorerTree tree)
        {
            ActionContext = new ActionContext();
            ObjectExplorerContext = tree.NavigationContext = new NavigationContextProvider();
        }

        public ActionContext ActionContext { get; private set; }
        public NavigationContextProvider ObjectExplorerContext { get; private set; }
    }

    /// <summary>
    /// The Object Explorer service; the same object answers for the explorer window's id.
    /// </summary>
    public class ObjectExplorerService : IObjectExplorerService
    {
        readonly ObjectExplorerTree tree;
        readonly ContextService contextService;

        public ObjectExplorerService(ObjectExplorerTree tree)
        {
            this.tree = tree;
            contextService = new ContextService(tree);
            tree.AfterSelect += (sender, e) => contextService.ActionContext.Raise();
        }

        private ObjectExplorerTree Tree { get { return tree; } }

        public void GetSelectedNodes(out int nodeCount, out INodeInformation[] nodes)
        {
            ExplorerHierarchyNode selected = tree.SelectedNode as ExplorerHierarchyNode;
            nodes = selected == null ? new INodeInformation[0] : new INodeInformation[] { selected.Information };
            nodeCount = nodes.Length;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IContextService) ? contextService : null;
        }
    }
}
