// Stand-in for the maker's shell service locator (Devart.Shell.ServiceManager) and the command
// contracts the add-in uses. The host that plays the shell sets Container and Commands.
using System;
using System.Diagnostics;
using System.Drawing;

namespace Devart.Shell
{
    public static class Constants
    {
        /// <summary>
        /// Id of the SQL Server provider, the key of its container and connections.
        /// </summary>
        public static readonly Guid SqlProviderId = new Guid("5D3B2E0C-8F1A-4C55-9A53-6E0B8C7A4F21");
    }

    public static class ServiceManager
    {
        /// <summary>
        /// The shell's service container; null where no shell runs.
        /// </summary>
        public static IIocContainer Container { get; set; }

        public static ICommandService Commands { get; set; }

        public static IIocContainer GetContainer(Guid id)
        {
            return ((IIocContainerBuilder)Container)[id];
        }

        public static T GetService<T>()
        {
            return (T)Container.Resolve(typeof(T));
        }

        public static void HandleException(object sender, Exception e)
        {
            Trace.TraceError("{0}: {1}", sender, e);
        }
    }

    public interface ICommandService
    {
        CommandStatus UpdateCommand(ICommand command, object context);
        void InvokeCommand(ICommand command, object parameter);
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

    public interface IWindow
    {
    }

    public interface IHierarchyWindow
    {
    }

    public delegate void DataObjectCreatedEventHandler(object sender, EventArgs e);
}
