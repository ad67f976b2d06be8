// Stand-in for the maker's shell service locator (Devart.Shell.ServiceManager) and the command
// contracts. The host that plays the shell adds its services and sets Container.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Devart.Shell
{
    public static class Constants
    {
        /// <summary>
        /// Id of the SQL Server provider, the key of its container and connections.
        /// </summary>
        public static readonly Guid SqlProviderId = new Guid("5D3B2E0C-8F1A-4C55-9A53-6E0B8C7A4F21");
    }

    public delegate void ServiceCreatedEventHandler(Guid serviceId, object service);

    /// <summary>
    /// The shell's services by type; services the shell does not hold come from its container.
    /// </summary>
    public static class ServiceManager
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Raised with the service's type GUID when the shell adds a service.
        /// </summary>
        public static event ServiceCreatedEventHandler ServiceCreated;

        /// <summary>
        /// The shell's service container; null where no shell runs.
        /// </summary>
        public static IIocContainer Container { get; set; }

        public static void AddService(Type serviceType, object service)
        {
            lock (services)
                services[serviceType] = service;
            ServiceCreatedEventHandler handler = ServiceCreated;
            if (handler != null)
                handler(serviceType.GUID, service);
        }

        /// <summary>
        /// Drops every service, as the shell does when it closes.
        /// </summary>
        public static void RemoveServices()
        {
            lock (services)
                services.Clear();
            ServiceCreated = null;
        }

        public static bool IsServiceLoaded(Type serviceType)
        {
            lock (services)
                return services.ContainsKey(serviceType);
        }

        public static T TryGetService<T>() where T : class
        {
            object service;
            lock (services)
                services.TryGetValue(typeof(T), out service);
            return service as T;
        }

        public static T GetService<T>()
        {
            object service;
            lock (services)
                if (services.TryGetValue(typeof(T), out service))
                    return (T)service;
            return (T)Container.Resolve(typeof(T));
        }

        public static IIocContainer GetContainer(Guid id)
        {
            return ((IIocContainerBuilder)Container)[id];
        }

        public static ICommandService Commands { get { return TryGetService<ICommandService>(); } }
        public static ICommandBarService CommandBars { get { return TryGetService<ICommandBarService>(); } }
        public static IModuleService Modules { get { return TryGetService<IModuleService>(); } }
        public static IDocumentService Documents { get { return TryGetService<IDocumentService>(); } }
        public static IWindowService Windows { get { return TryGetService<IWindowService>(); } }
        public static IOptionsService Options { get { return TryGetService<IOptionsService>(); } }
        public static IShellService Shell { get { return TryGetService<IShellService>(); } }
        public static IMessageService Messages { get { return TryGetService<IMessageService>(); } }
        public static IWaitService Wait { get { return TryGetService<IWaitService>(); } }
        public static IUIShellService UIShell { get { return TryGetService<IUIShellService>(); } }
        public static IImageService Images { get { return TryGetService<IImageService>(); } }

        /// <summary>
        /// The culture of the shell's user interface.
        /// </summary>
        public static CultureInfo CultureInfo
        {
            get { return Shell != null ? Shell.LocaleInfo : CultureInfo.CurrentUICulture; }
        }

        public static void TraceException(object sender, Exception e)
        {
            Trace.TraceError("{0}: {1}", sender, e);
        }

        /// <summary>
        /// Reports an exception through the shell's error handler: a suppressed one is only traced,
        /// a message exception shows its message, any other shows the error report, whose sections
        /// the handler may add to.
        /// </summary>
        public static void HandleException(object sender, Exception e)
        {
            TraceException(sender, e);
            IErrorHandler handler = TryGetService<IErrorHandler>();
            IMessageService messages = Messages;
            if (messages == null || handler != null && handler.ShouldSuppressException(sender, e))
                return;
            if (handler != null && handler.IsMessageException(sender, e))
            {
                if (handler.ShouldShowMessageException(sender, e))
                    messages.ShowError(null, "{0}", handler.GetCustomMessage(e) ?? e.Message);
                return;
            }
            messages.ShowError(null, "{0}", ErrorReport(handler, sender, e));
        }

        static string ErrorReport(IErrorHandler handler, object sender, Exception e)
        {
            IProductInfo productInfo = handler == null ? null : handler.GetProductInfo(sender, e);
            if (productInfo == null && Shell != null)
                productInfo = Shell.ProductInfo;
            StringBuilder text = new StringBuilder();
            foreach (ErrorReportInfoType section in Enum.GetValues(typeof(ErrorReportInfoType)))
            {
                text.AppendLine("[" + section + "]");
                if (section == ErrorReportInfoType.ExceptionInfo)
                    text.AppendLine(e.ToString());
                else if (section == ErrorReportInfoType.ProductInfo && productInfo != null)
                    text.AppendLine(productInfo.GetString(ProductInfoString.ProductName) + " " + productInfo.Version);
                if (handler != null)
                    handler.AddErrorReportText(section, text, sender, e, productInfo, 0);
            }
            return text.ToString();
        }
    }

    public interface ICommandService
    {
        ICommand AddCommand(string name, string category, string group, string text, string toolTip, int priority, CommandBehaviour behaviour);
        /// <summary>
        /// The command of that category and name, or null.
        /// </summary>
        ICommand FindCommand(string category, string name);
        CommandStatus UpdateCommand(ICommand command, object context);
        void InvokeCommand(ICommand command, object parameter);
        void InvokeCommand(string name, string category, object parameter);
    }

    public enum CommandBehaviour
    {
        Standard
    }

    public delegate void CommandHandler(ICommand command, ref CommandStatus status, object parameter);

    /// <summary>
    /// Takes the handlers that run (and update) a command.
    /// </summary>
    public interface ICommandTarget
    {
        void RegisterCommandHandlers(string name, string category, CommandHandler executeHandler, CommandHandler updateHandler);
    }

    public enum CommandBarType
    {
        Toolbar,
        Menu
    }

    public enum CommandBarControlType
    {
        Command,
        Menu,
        UndoList
    }

    [Flags]
    public enum CommandBarItemFlags
    {
        None = 0,
        BeginGroup = 1
    }

    /// <summary>
    /// Menus and toolbars, and the command controls placed on them by priority.
    /// </summary>
    public interface ICommandBarService
    {
        void AddCommandBar(CommandBarType type, string name, string text, string parentBar, int priority, bool visible, object image, object tag, Guid id);
        void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority);
        void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority, CommandBarItemFlags flags);
        void AddBarControl(CommandBarControlType type, string command, string category, string bar, int priority, string popupName);
    }

    public interface ICommand
    {
        string Text { get; }
        Image Image { get; }
        bool Enabled { get; }
        bool Visible { get; }
    }

    public enum CommandStatus
    {
        Success
    }

    public interface IHierarchyWindow
    {
    }

    public delegate void DataObjectCreatedEventHandler(object sender, EventArgs e);
}
