// Stand-in for the service contracts of the maker's shell (Devart.Shell): documents, windows,
// options, messages, images, modules and the shell itself, as the application calls them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell
{
    public interface IModuleService
    {
        bool IsModuleRegistered(Guid moduleId);
    }

    [Guid("8B0F3C2E-6A51-4D7B-9E24-1C5A7F3D9B60")]
    public interface IDocumentService
    {
        IDocument CreateDocument(string moniker, string documentType, Guid editorId, bool untitled, object content, object connection, object tag);
        /// <summary>
        /// The open document of that moniker, or null.
        /// </summary>
        IDocument FindDocument(string moniker);
    }

    public interface IDocument
    {
        string Moniker { get; }
        bool Modified { get; }
        IWindow Window { get; }
    }

    public interface IWindow
    {
        void Activate();
    }

    public interface IDocumentWindow : IWindow
    {
        IDocument Document { get; }
    }

    public interface IRecentFileProvider
    {
        event EventHandler ListChanged;
        IEnumerable<string> RecentFiles { get; }
    }

    public delegate void WindowEventHandler(IWindow window);

    public interface IWindowService
    {
        event WindowEventHandler WindowCreated;
        IWin32Window DialogOwner { get; }
        IDocumentWindow CreateDocumentWindow(IDocument document);
    }

    public class OptionGroup
    {
        readonly IDictionary<string, object> values;

        public OptionGroup(string id, IDictionary<string, object> values)
        {
            Id = id;
            this.values = values;
        }

        public string Id { get; private set; }

        public object GetValue(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }
    }

    public class OptionsChangedEventArgs : EventArgs
    {
        public OptionsChangedEventArgs(OptionGroup group)
        {
            OptionGroup = group;
        }

        public OptionGroup OptionGroup { get; private set; }

        public string OptionGroupId
        {
            get { return OptionGroup.Id; }
        }
    }

    public interface IOptionsService
    {
        event EventHandler<OptionsChangedEventArgs> OptionsChanged;
        object GetValue(string group, string name);
        void SetValue(string group, string name, object value);
    }

    public enum IdeType
    {
        StudioShell,
        VisualStudio,
        MonoDevelop,
        PDPackage
    }

    /// <summary>
    /// What the shell does at start-up.
    /// </summary>
    public enum StartupAction
    {
        ShowStartPage,
        LoadLastProject,
        CreateSql,
        ShowEmpty
    }

    public interface IShellService
    {
        IProductInfo ProductInfo { get; }
        CultureInfo LocaleInfo { get; }
        IdeType IdeType { get; }
    }

    public interface IMessageService
    {
        void ShowError(IWin32Window owner, string format, params object[] args);
    }

    public interface IWaitService
    {
        void Start();
        void Stop();
    }

    public interface IUIShellService
    {
        void OpenEditor(string path);
        void OpenEditor(string path, string documentType, Guid editorId, object connection, object database, object tag, bool activate);
    }

    public interface IImageService
    {
        Image GetImage(int imageId);
    }

    public enum ErrorReportInfoType
    {
        ExceptionInfo,
        ProductInfo,
        ActivationInfo
    }

    /// <summary>
    /// The application's part in reporting errors.
    /// </summary>
    public interface IErrorHandler
    {
        bool ShouldTrackMessages(Control control);
        bool ShouldSuppressException(object sender, Exception exception);
        bool IsMessageException(object sender, Exception exception);
        bool ShouldShowMessageException(object sender, Exception exception);
        string GetCustomMessage(Exception exception);
        bool IsFatalException(object sender, Exception exception);
        IProductInfo GetProductInfo(object sender, Exception exception);
        void AddErrorReportText(ErrorReportInfoType infoType, StringBuilder text, object sender, Exception exception, IProductInfo productInfo, int level);
    }
}
