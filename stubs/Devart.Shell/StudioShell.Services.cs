// Stand-in for the maker's studio shell: its document, window, option, message, wait, image, module,
// connection, provider and category services.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Devart.DbForge;

namespace Devart.Shell
{
    public sealed partial class StudioShell
    {
        /// <summary>
        /// Nested services that back the shell's interfaces with in-memory lists and WinForms
        /// controls. Opening a path moves it to the top of the recent-files file, dropping any
        /// case-insensitive duplicate. It then either activates the window of the already-open
        /// document or reads the file into a new document shown as a tab, whose TextBox sets
        /// Modified on each edit; the longer OpenEditor overload ignores all but the path. Options
        /// live in per-group dictionaries, parsed from XML by Enum.Parse or Convert.ChangeType, and
        /// each SetValue raises OptionsChanged. Start and Stop nest on a counter, and images are
        /// blank bitmaps.
        /// </summary>
        sealed class Document : IDocument
        {
            public string Moniker { get; set; }
            public bool Modified { get; set; }
            public IWindow Window { get; set; }
            public string Text { get; set; }
        }

        sealed class DocumentWindow : IDocumentWindow
        {
            public TabPage Page;
            public IDocument Document { get; set; }

            public void Activate()
            {
                ((TabControl)Page.Parent).SelectedTab = Page;
            }
        }

        /// <summary>
        /// Open documents by moniker, the editor that opens files, and the recent-files list, one
        /// path a line in its file, newest first.
        /// </summary>
        sealed class DocumentService : IDocumentService, IUIShellService, IRecentFileProvider
        {
            readonly StudioShell shell;
            readonly string recentFile;
            readonly List<Document> open = new List<Document>();

            public DocumentService(StudioShell shell, string recentFile)
            {
                this.shell = shell;
                this.recentFile = recentFile;
            }

            public event EventHandler ListChanged;

            public IEnumerable<string> RecentFiles
            {
                get { return File.Exists(recentFile) ? File.ReadAllLines(recentFile).Where(line => line.Length > 0).ToList() : new List<string>(); }
            }

            public IDocument CreateDocument(string moniker, string documentType, Guid editorId, bool untitled, object content, object connection, object tag)
            {
                Document document = new Document { Moniker = moniker, Text = content as string ?? string.Empty };
                open.Add(document);
                return document;
            }

            public IDocument FindDocument(string moniker)
            {
                return open.FirstOrDefault(d => string.Equals(d.Moniker, moniker, StringComparison.OrdinalIgnoreCase));
            }

            public void OpenEditor(string path)
            {
                AddRecentFile(path);
                IDocument document = FindDocument(path);
                if (document == null)
                {
                    document = CreateDocument(path, Path.GetExtension(path), Guid.Empty, false, File.ReadAllText(path), null, null);
                    ServiceManager.Windows.CreateDocumentWindow(document);
                }
                else
                    document.Window.Activate();
            }

            public void OpenEditor(string path, string documentType, Guid editorId, object connection, object database, object tag, bool activate)
            {
                OpenEditor(path);
            }

            void AddRecentFile(string path)
            {
                List<string> files = RecentFiles.Where(file => !string.Equals(file, path, StringComparison.OrdinalIgnoreCase)).ToList();
                files.Insert(0, path);
                File.WriteAllLines(recentFile, files);
                if (ListChanged != null)
                    ListChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Document windows as tabs of the shell window; the shell window owns its dialogs.
        /// </summary>
        sealed class WindowService : IWindowService
        {
            readonly StudioShell shell;

            public WindowService(StudioShell shell)
            {
                this.shell = shell;
            }

            public event WindowEventHandler WindowCreated;

            public IWin32Window DialogOwner
            {
                get { return shell.window; }
            }

            public IDocumentWindow CreateDocumentWindow(IDocument document)
            {
                Document shown = (Document)document;
                TextBox editor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = shown.Text };
                editor.TextChanged += (sender, e) => shown.Modified = true;
                TabPage page = new TabPage(Path.GetFileName(document.Moniker));
                page.Controls.Add(editor);
                DocumentWindow window = new DocumentWindow { Page = page, Document = document };
                shown.Window = window;
                shell.documents.TabPages.Add(page);
                shell.documents.SelectedTab = page;
                if (WindowCreated != null)
                    WindowCreated(window);
                return window;
            }
        }

        /// <summary>
        /// Option values by group and name; a change tells the listeners which group changed.
        /// </summary>
        sealed class OptionsService : IOptionsService
        {
            readonly Dictionary<string, Dictionary<string, object>> groups = new Dictionary<string, Dictionary<string, object>>();

            /// <summary>
            /// Starts from &lt;option group name type value&gt; elements; type names the value's type.
            /// </summary>
            public OptionsService(IEnumerable<XElement> options)
            {
                foreach (XElement option in options)
                {
                    Type type = Type.GetType((string)option.Attribute("type"), true);
                    string value = (string)option.Attribute("value");
                    Group((string)option.Attribute("group"))[(string)option.Attribute("name")] = type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type);
                }
            }

            public event EventHandler<OptionsChangedEventArgs> OptionsChanged;

            Dictionary<string, object> Group(string group)
            {
                Dictionary<string, object> values;
                if (!groups.TryGetValue(group, out values))
                    groups[group] = values = new Dictionary<string, object>();
                return values;
            }

            public object GetValue(string group, string name)
            {
                object value;
                return Group(group).TryGetValue(name, out value) ? value : null;
            }

            public void SetValue(string group, string name, object value)
            {
                Group(group)[name] = value;
                if (OptionsChanged != null)
                    OptionsChanged(this, new OptionsChangedEventArgs(new OptionGroup(group, Group(group))));
            }
        }

        /// <summary>
        /// Shows messages in a window of their own, which the user closes.
        /// </summary>
        sealed class MessageService : IMessageService
        {
            readonly StudioShell shell;

            public MessageService(StudioShell shell)
            {
                this.shell = shell;
            }

            public void ShowError(IWin32Window owner, string format, params object[] args)
            {
                Form message = new Form { Text = "Error", Width = 420, Height = 180, StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false };
                Label text = new Label { Text = string.Format(ServiceManager.CultureInfo, format, args), Dock = DockStyle.Fill, Padding = new Padding(10) };
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                ok.Click += (sender, e) => message.Close();
                message.Controls.Add(text);
                message.Controls.Add(ok);
                message.Show(owner ?? shell.window);
            }
        }

        sealed class WaitService : IWaitService
        {
            int depth;

            public void Start()
            {
                if (depth++ == 0)
                    Cursor.Current = Cursors.WaitCursor;
            }

            public void Stop()
            {
                if (--depth == 0)
                    Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The shell's images by id; each is a blank placeholder.
        /// </summary>
        sealed class ImageService : IImageService
        {
            readonly Dictionary<int, Image> images = new Dictionary<int, Image>();

            public Image GetImage(int imageId)
            {
                Image image;
                if (!images.TryGetValue(imageId, out image))
                    images[imageId] = image = new Bitmap(16, 16);
                return image;
            }
        }

        sealed class ModuleService : IModuleService
        {
            readonly HashSet<Guid> modules;

            public ModuleService(IEnumerable<Guid> modules)
            {
                this.modules = new HashSet<Guid>(modules);
            }

            public bool IsModuleRegistered(Guid moduleId)
            {
                return modules.Contains(moduleId);
            }
        }

        /// <summary>
        /// The connections the shell knows; a new one is entered in a window of its own.
        /// </summary>
        sealed class ConnectionList : IConnectionList
        {
            readonly List<string> connections;

            public ConnectionList(IEnumerable<string> known)
            {
                connections = known.ToList();
            }

            public IEnumerable<string> ConnectionStrings
            {
                get { return connections; }
            }

            public void ShowNewConnectionWindow(IWin32Window owner)
            {
                Form window = new Form { Name = "NewConnection", Text = "New Connection", Width = 420, Height = 120, ShowInTaskbar = false };
                TextBox connectionString = new TextBox { Dock = DockStyle.Top };
                Button ok = new Button { Text = "Connect", Dock = DockStyle.Bottom };
                ok.Click += (sender, e) =>
                {
                    connections.Add(connectionString.Text);
                    window.Close();
                };
                window.Controls.Add(connectionString);
                window.Controls.Add(ok);
                window.Show(owner);
            }
        }

        /// <summary>
        /// The data providers the shell knows by name; each makes a generic connection-string builder.
        /// </summary>
        sealed class ProviderService : IDatabaseProviderService
        {
            sealed class Provider : IDatabaseProvider, IFactory
            {
                public object CreateObject(string name)
                {
                    if (name != "ConnectionString")
                        throw new ArgumentException("Unknown object " + name, "name");
                    return new DbConnectionStringBuilder();
                }
            }

            readonly HashSet<string> names;

            public ProviderService(IEnumerable<string> names)
            {
                this.names = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
            }

            public IDatabaseProvider this[string providerName]
            {
                get
                {
                    if (!names.Contains(providerName))
                        throw new MessageException(string.Format("The data provider '{0}' is not installed.", providerName));
                    return new Provider();
                }
            }
        }

        /// <summary>
        /// Categories by id, each with a blank placeholder image.
        /// </summary>
        sealed class CategoryService : ICategoryService, ICategoryImageProvider
        {
            sealed class Category : ICategory
            {
                public string Name { get; set; }
            }

            readonly Dictionary<Guid, string> names;

            public CategoryService(Dictionary<Guid, string> names)
            {
                this.names = names;
            }

            public ICategory GetCategory(Guid categoryId)
            {
                string name;
                if (!names.TryGetValue(categoryId, out name))
                    throw new ArgumentException("Unknown category " + categoryId, "categoryId");
                return new Category { Name = name };
            }

            public ICategoryImageProvider GetCategoryImageProviderByCategory(Guid categoryId)
            {
                return this;
            }

            public Image GetImage(Guid categoryId)
            {
                return new Bitmap(16, 16);
            }
        }
    }
}
