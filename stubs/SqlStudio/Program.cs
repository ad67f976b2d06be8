// Stand-in for the SQL Server Management Studio program: registers the machine's COM classes from
// registry.xml, shows the host window and, once it is up, loads the add-in whose assembly path is
// the first argument.
using System;
using System.IO;
using System.Windows.Forms;

namespace SqlStudio
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            ComActivation.ClassRegistry.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry.xml"));
            HostWindow host = new HostWindow(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers.xml"));
            if (args.Length > 0)
                host.Shown += (sender, e) => host.LoadAddIn(Path.GetFullPath(args[0]));
            Application.Run(host);
        }
    }
}
