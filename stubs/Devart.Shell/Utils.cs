// Stand-in for the maker's utility classes (Devart.Shell, Devart.Shell.Common, Devart.Shell.Common.Utils,
// Devart.DbForge), as the application calls them.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Devart.Shell.Common.Utils
{
    public static class MiscUtils
    {
        /// <summary>
        /// The bitmap embedded in the assembly under a resource name ending with the name, or null.
        /// </summary>
        public static Bitmap GetBitmap(Assembly assembly, string name)
        {
            if (assembly == null || string.IsNullOrEmpty(name))
                return null;
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n == name || n.EndsWith("." + name));
            if (resource == null)
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(resource))
                return new Bitmap(stream);
        }

        /// <summary>
        /// Opens the link in the system's browser; where none is installed, says so.
        /// </summary>
        public static void OpenLinkNewWindow(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                ServiceManager.Messages.ShowError(null, "No program opens {0}: {1}", url, e.Message);
            }
        }

        /// <summary>
        /// Opens a product link, telling the site where it was followed from.
        /// </summary>
        public static void OpenLinkNewWindow(IProductInfo productInfo, string url, string source)
        {
            OpenLinkNewWindow(url + (url.Contains("?") ? "&" : "?") + "source=" + Uri.EscapeDataString(source));
        }

        /// <summary>
        /// The product's hidden strings stay hidden: this stand-in decodes none.
        /// </summary>
        public static string FromBase64(string encoded)
        {
            throw new NotSupportedException("The stand-in framework does not decode hidden strings.");
        }
    }

    public static class WinUtils
    {
        /// <summary>
        /// Restores the floating-point control word that native code may change; under Mono there
        /// is none to restore.
        /// </summary>
        public static void FixFPU()
        {
        }

        public static bool SystemHasLargeFonts
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    return graphics.DpiX > 96;
            }
        }
    }

    public static class FileUtils
    {
        public static void ClearReadOnlyAttribute(string path)
        {
            if (File.Exists(path))
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
        }
    }
}

namespace Devart.Shell.Common
{
    public static class Tracer
    {
        public static void WriteException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}

namespace Devart.Shell
{
    public static class VisualStyleConstants
    {
        public static readonly Font FontUI = new Font("Tahoma", 8.25f);
        public static readonly Font FontUIBold = new Font(FontUI, FontStyle.Bold);
    }

    public static class CommonModules
    {
        public static readonly Guid ObjectExplorerGuid = new Guid("2F6A1C7D-0B3E-4E59-8D1A-6C4B9E27F305");
        public static readonly Guid ProjectsGuid = new Guid("A41D8E62-7C05-4B9F-B3E8-5D2F6C1A9087");
    }

    public static class DocumentUtils
    {
        static int untitled;

        /// <summary>
        /// A moniker for a SQL document: the name given, or a new untitled one.
        /// </summary>
        public static string GenerateSqlMoniker(string name, string documentType)
        {
            return string.IsNullOrEmpty(name) ? string.Format("SQLQuery{0}.sql", Interlocked.Increment(ref untitled)) : name;
        }
    }
}

namespace Devart.DbForge
{
    public static class DbForgeUtils
    {
        /// <summary>
        /// Adds the connections the shell knows, their passwords left out, to an error report.
        /// </summary>
        public static void GenerateConnectionsInfo(StringBuilder text)
        {
            IConnectionList connections = Shell.ServiceManager.TryGetService<IConnectionList>();
            text.AppendLine("Connections:");
            if (connections == null)
                return;
            foreach (string connectionString in connections.ConnectionStrings)
            {
                var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
                builder.Remove("Password");
                builder.Remove("Pwd");
                text.AppendLine("  " + builder.ConnectionString);
            }
        }

        public static void ShowNotSupportedMessage(string message)
        {
            Shell.ServiceManager.Messages.ShowError(null, "{0}", message);
        }
    }

    /// <summary>
    /// The connection strings of the shell's open connections.
    /// </summary>
    public interface IConnectionList
    {
        System.Collections.Generic.IEnumerable<string> ConnectionStrings { get; }
    }
}
