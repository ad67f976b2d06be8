// Stand-in for the maker's studio shell, the program that hosts the application: a window with a
// main menu, toolbars and a document area, and the shell's services (commands, command bars,
// documents with a recent-files list kept in a small file, windows, options, messages, wait cursor,
// images, modules, data providers and categories), read from a small settings file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Devart.DbForge;

namespace Devart.Shell
{
    public sealed partial class StudioShell : IShellService, IDisposable
    {
        readonly Form window = new Form { Text = "Studio", Width = 1100, Height = 800 };
        readonly MenuStrip mainMenu = new MenuStrip();
        readonly TabControl documents = new TabControl { Dock = DockStyle.Fill };
        readonly CommandService commands;
        readonly ShellContainer container = new ShellContainer();
        readonly ConnectionList connections;

        /// <summary>
        /// Comes up with the settings of the file: &lt;module id&gt;, &lt;option group name type value&gt;,
        /// &lt;recentFiles file&gt; (relative to the settings file), &lt;provider name&gt;,
        /// &lt;category id name&gt; and &lt;connection&gt; elements.
        /// </summary>
        public StudioShell(string settingsFile)
        {
            XElement settings = XElement.Load(settingsFile);
            string folder = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            ServiceManager.RemoveServices();
            ServiceManager.Container = container;
            window.Controls.Add(documents);
            window.Controls.Add(mainMenu);
            window.MainMenuStrip = mainMenu;

            commands = new CommandService();
            CommandBarService bars = new CommandBarService(this);
            DocumentService documentService = new DocumentService(this, Path.Combine(folder, (string)settings.Element("recentFiles").Attribute("file")));
            AddService<ICommandService>(commands);
            AddService<ICommandBarService>(bars);
            AddService<IModuleService>(new ModuleService(settings.Elements("module").Select(m => new Guid((string)m.Attribute("id")))));
            AddService<IOptionsService>(new OptionsService(settings.Elements("option")));
            AddService<IShellService>(this);
            AddService<IMessageService>(new MessageService(this));
            AddService<IWaitService>(new WaitService());
            AddService<IImageService>(new ImageService());
            AddService<IWindowService>(new WindowService(this));
            AddService<IDocumentService>(documentService);
            AddService<IUIShellService>(documentService);
            connections = new ConnectionList(settings.Elements("connection").Select(c => c.Value));
            AddService<IConnectionList>(connections);
            AddService<IDatabaseProviderService>(new ProviderService(settings.Elements("provider").Select(p => (string)p.Attribute("name"))));
            AddService<ICategoryService>(new CategoryService(settings.Elements("category").ToDictionary(c => new Guid((string)c.Attribute("id")), c => (string)c.Attribute("name"))));

            bars.AddStandardBars();
            RegisterShellCommands();
        }

        public Form Window
        {
            get { return window; }
        }

        public IProductInfo ProductInfo { get; set; }

        public CultureInfo LocaleInfo
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public IdeType IdeType
        {
            get { return IdeType.StudioShell; }
        }

        /// <summary>
        /// The application's error handler, asked whenever the shell reports an exception.
        /// </summary>
        public IErrorHandler ErrorHandler
        {
            set { AddService<IErrorHandler>(value); }
        }

        /// <summary>
        /// Where the application registers the handlers of its commands.
        /// </summary>
        public ICommandTarget CommandTarget
        {
            get { return commands; }
        }

        public TabControl Documents
        {
            get { return documents; }
        }

        public MenuStrip MainMenu
        {
            get { return mainMenu; }
        }

        /// <summary>
        /// Shows the start page as the first document tab.
        /// </summary>
        public void ShowStartPage(Control startPage)
        {
            TabPage page = new TabPage("Start Page") { Name = "StartPage" };
            startPage.Dock = DockStyle.Fill;
            page.Controls.Add(startPage);
            documents.TabPages.Insert(0, page);
            documents.SelectedTab = page;
        }

        public void Dispose()
        {
            window.Dispose();
            ServiceManager.RemoveServices();
            ServiceManager.Container = null;
        }

        static void AddService<T>(object service)
        {
            ServiceManager.AddService(typeof(T), service);
        }

        /// <summary>
        /// The shell's own commands: opening a file, showing the start page, a new connection.
        /// </summary>
        void RegisterShellCommands()
        {
            commands.AddCommand("Open", "Standard", "File", "&Open File...", "Open a file", 1010, CommandBehaviour.Standard);
            commands.RegisterCommandHandlers("Open", "Standard", (ICommand command, ref CommandStatus status, object parameter) =>
            {
                string path = parameter as string;
                if (path == null)
                    using (OpenFileDialog dialog = new OpenFileDialog())
                        if (dialog.ShowDialog(window) == DialogResult.OK)
                            path = dialog.FileName;
                if (path != null)
                    ServiceManager.UIShell.OpenEditor(path);
            }, null);
            commands.AddCommand("ShowStartPage", "Standard", "View", "Start Page", "Show the start page", 510, CommandBehaviour.Standard);
            commands.RegisterCommandHandlers("ShowStartPage", "Standard", (ICommand command, ref CommandStatus status, object parameter) =>
            {
                if (documents.TabPages.ContainsKey("StartPage"))
                    documents.SelectedTab = documents.TabPages["StartPage"];
            }, null);
            commands.AddCommand("NewConnection", "DbForge", "Database", "New Connection...", "Add a database connection", 510, CommandBehaviour.Standard);
            commands.RegisterCommandHandlers("NewConnection", "DbForge", (ICommand command, ref CommandStatus status, object parameter) =>
                connections.ShowNewConnectionWindow(window), null);
        }
    }
}
