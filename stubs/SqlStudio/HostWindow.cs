// Stand-in for the SQL Server Management Studio host program: a window with the Object Explorer,
// a document area for query and tool windows, node context menus from each node's menu handler,
// and add-in loading the way SSMS drives an add-in (IDTExtensibility2).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace SqlStudio
{
    /// <summary>
    /// Enumerates only the Object Explorer and the tool windows made by CreateToolWindow2. The
    /// Windows collection of the real Visual Studio shell holds every window of the host.
    /// </summary>
    public class HostWindow : Form
    {
        /// <summary>
        /// Version of the automation model; the add-in reads it as SSMS 2008 R2.
        /// </summary>
        public const string Version = "2009.100.0.0";
        const string ObjectExplorerKind = "{D114938F-591C-46CF-A785-500A82D97410}";
        static readonly Guid ObjectExplorerControlId = new Guid("26E139FB-2DD3-49c1-BE58-3F8DA45DBA3A");

        readonly ObjectExplorerTree tree = new ObjectExplorerTree();
        readonly TabControl documents = new TabControl();
        readonly ObjectExplorerService explorerService;
        readonly List<object> windows = new List<object>();
        IDTExtensibility2 addIn;

        public HostWindow(string serversFile)
        {
            // SSMS runs with SMO loaded; the add-in looks its Urn type up among the loaded assemblies.
            GC.KeepAlive(typeof(Urn));
            Text = "SQL Server Management Studio";
            Width = 1000;
            Height = 700;
            tree.Dock = DockStyle.Left;
            tree.Width = 300;
            documents.Dock = DockStyle.Fill;
            Controls.Add(documents);
            Controls.Add(tree);
            tree.Load(XElement.Load(serversFile));
            explorerService = new ObjectExplorerService(tree);
            tree.NodeMouseClick += (sender, e) =>
            {
                if (e.Button != MouseButtons.Right)
                    return;
                tree.SelectedNode = e.Node;
                ContextMenuFor(e.Node).Show(tree, e.Location);
            };
            windows.Add(AutomationObject.Create(new HostToolWindow(this, ObjectExplorerKind, "Object Explorer", null), typeof(Window2), typeof(Window)));
            Dte = AutomationObject.Create(new Automation(this), typeof(DTE2), typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));
            ServiceCache.ScriptFactory = new ScriptFactory(this);
            FormClosing += (sender, e) => UnloadAddIn();
        }

        /// <summary>
        /// The automation object handed to add-ins (EnvDTE80.DTE2 and the OLE service provider).
        /// </summary>
        public object Dte { get; private set; }

        public ObjectExplorerTree Tree { get { return tree; } }

        public TabControl Documents { get { return documents; } }

        /// <summary>
        /// Creates the add-in class of an add-in assembly and connects it, as after start-up.
        /// </summary>
        public IDTExtensibility2 LoadAddIn(string assemblyPath)
        {
            Type type = Assembly.LoadFrom(assemblyPath).GetExportedTypes()
                .First(t => t.IsClass && !t.IsAbstract && typeof(IDTExtensibility2).IsAssignableFrom(t));
            addIn = (IDTExtensibility2)Activator.CreateInstance(type);
            object registration = AutomationObject.Create(new AddInRegistration(type.FullName), typeof(AddIn));
            Array custom = new object[0];
            addIn.OnConnection(Dte, ext_ConnectMode.ext_cm_AfterStartup, registration, ref custom);
            return addIn;
        }

        public void UnloadAddIn()
        {
            if (addIn == null)
                return;
            Array custom = new object[0];
            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            addIn = null;
        }

        /// <summary>
        /// The node's context menu: the host's own Refresh, then each item of the node's menu
        /// handler, updated first, as Windows Forms items.
        /// </summary>
        public ContextMenuStrip ContextMenuFor(TreeNode treeNode)
        {
            ExplorerHierarchyNode node = (ExplorerHierarchyNode)treeNode;
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Refresh", null, (sender, e) => node.Refresh());
            foreach (ToolsMenuItemBase item in node.Information.MenuHandler.Items)
            {
                item.UpdateMenuCommandStatus(null);
                IWinformsMenuHandler winformsItem = item as IWinformsMenuHandler;
                if (winformsItem != null)
                    menu.Items.AddRange(winformsItem.GetMenuItems());
            }
            return menu;
        }

        QueryDocument ActiveQuery
        {
            get { return documents.SelectedTab == null ? null : documents.SelectedTab.Tag as QueryDocument; }
        }

        TabPage AddDocument(string title, Control content, object tag)
        {
            TabPage page = new TabPage(title) { Tag = tag };
            content.Dock = DockStyle.Fill;
            page.Controls.Add(content);
            documents.TabPages.Add(page);
            documents.SelectedTab = page;
            return page;
        }

        /// <summary>
        /// DTE2 and the OLE service provider: the services are the Object Explorer's.
        /// </summary>
        class Automation
        {
            readonly HostWindow host;

            public Automation(HostWindow host)
            {
                this.host = host;
            }

            public string Version
            {
                get { return HostWindow.Version; }
            }

            public Windows Windows
            {
                // Enumerates only the Object Explorer and the tool windows made by
                // CreateToolWindow2. The Windows collection of the real Visual Studio shell holds
                // every window of the host.
                get { return (Windows)AutomationObject.Create(new WindowCollection(host), typeof(Windows2), typeof(Windows)); }
            }

            public Document ActiveDocument
            {
                get
                {
                    QueryDocument query = host.ActiveQuery;
                    return query == null ? null : (Document)AutomationObject.Create(query, typeof(Document));
                }
            }

            public EnvDTE.DTE DTE
            {
                get { return (EnvDTE.DTE)host.Dte; }
            }

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                if (guidService == ObjectExplorerControlId || guidService == typeof(IObjectExplorerService).GUID)
                {
                    ppvObject = Marshal.GetIUnknownForObject(host.explorerService);
                    return 0;
                }
                ppvObject = IntPtr.Zero;
                return unchecked((int)0x80004002);
            }
        }

        class WindowCollection
        {
            readonly HostWindow host;

            public WindowCollection(HostWindow host)
            {
                this.host = host;
            }

            public IEnumerator GetEnumerator()
            {
                return host.windows.ToList().GetEnumerator();
            }

            /// <summary>
            /// Hosts a new instance of the named control type in a document tab.
            /// </summary>
            public Window CreateToolWindow2(AddIn addIn, string assemblyLocation, string typeName, string caption, string guidPosition, ref object control)
            {
                // In this stub the addIn argument is ignored and the control goes into a document
                // tab, with guidPosition kept only as the window's kind. Visual Studio instead
                // creates a dockable tool window owned by the add-in.
                control = Activator.CreateInstance(Assembly.LoadFrom(assemblyLocation).GetType(typeName, true));
                TabPage page = host.AddDocument(caption, (Control)control, null);
                object window = AutomationObject.Create(new HostToolWindow(host, guidPosition, caption, page), typeof(Window2), typeof(Window));
                host.windows.Add(window);
                return (Window)window;
            }
        }

        /// <summary>
        /// A window of the host: the Object Explorer (no page) or a tool window in a document tab.
        /// </summary>
        class HostToolWindow
        {
            readonly HostWindow host;
            readonly TabPage page;

            public HostToolWindow(HostWindow host, string kind, string caption, TabPage page)
            {
                this.host = host;
                ObjectKind = kind;
                Caption = caption;
                this.page = page;
            }

            public string ObjectKind { get; private set; }
            public string Caption { get; private set; }
            /// <summary>
            /// These three only store the value here, whereas in Visual Studio setting them changes
            /// how the window floats, docks or is sized.
            /// </summary>
            public bool IsFloating { get; set; }
            public vsWindowState WindowState { get; set; }
            public bool Linkable { get; set; }

            public void Activate()
            {
                if (page == null)
                    host.tree.Focus();
                else
                    host.documents.SelectedTab = page;
            }

            /// <summary>
            /// Does nothing in this stub, unlike Visual Studio, where it sets the picture shown on
            /// the window's tab.
            /// </summary>
            public void SetTabPicture(object picture)
            {
            }
        }

        class AddInRegistration
        {
            public AddInRegistration(string progId)
            {
                ProgID = progId;
            }

            public string ProgID { get; private set; }
        }

        class ScriptFactory : IScriptFactory
        {
            readonly HostWindow host;

            public ScriptFactory(HostWindow host)
            {
                this.host = host;
            }

            public void CreateNewBlankScript(ScriptType scriptType, UIConnectionInfo connection, IDbConnection databaseConnection)
            {
                QueryDocument query = new QueryDocument(connection, databaseConnection);
                string title = string.Format("SQLQuery{0}.sql - {1}.{2}", host.documents.TabPages.Count + 1, connection.ServerName, query.Database);
                host.AddDocument(title, query.Editor, query);
            }
        }
    }

    /// <summary>
    /// A query window: its connection and its text; as an automation Document its Selection
    /// inserts at the caret.
    /// </summary>
    public class QueryDocument
    {
        public QueryDocument(UIConnectionInfo connection, IDbConnection databaseConnection)
        {
            Connection = connection;
            DatabaseConnection = databaseConnection;
            Editor = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, AcceptsTab = true };
        }

        public UIConnectionInfo Connection { get; private set; }
        public IDbConnection DatabaseConnection { get; private set; }
        public TextBox Editor { get; private set; }

        public string Database
        {
            get { return DatabaseConnection.Database; }
        }

        public object Selection
        {
            get { return AutomationObject.Create(this, typeof(TextSelection)); }
        }

        /// <summary>
        /// Every flag except vsInsertFlagsCollapseToEnd is treated alike: the text always replaces
        /// the current selection and is left selected. In Visual Studio, flags such as
        /// vsInsertFlagsInsertAtStart or vsInsertFlagsCollapseToStart insert beside the selection
        /// or leave only the caret.
        /// </summary>
        public void Insert(string text, int flags)
        {
            Editor.SelectedText = text;
            if ((flags & (int)vsInsertFlags.vsInsertFlagsCollapseToEnd) == 0)
                Editor.Select(Editor.SelectionStart - text.Length, text.Length);
        }
    }
}
