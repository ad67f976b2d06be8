using System;
using System.IO;
using System.Windows.Forms;
using CommandRegistration;
using Devart.Shell;
using ErrorReporting;
using Licensing;
using TrialLicensing;

namespace App
{
    internal static class Program
    {
        /// <summary>
        /// Starts the shell with its settings, makes LicensedProductInfo its product info and
        /// ErrorReportHandler its error handler, runs the trial check, and only then opens the
        /// application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            StudioShell shell = new StudioShell(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shell.xml"));
            LicensedProductInfo productInfo = new LicensedProductInfo();
            shell.ProductInfo = productInfo;
            shell.ErrorHandler = new ErrorReportHandler();

            LicenseGuard.InvokeGuidStaticMethod(productInfo);
            productInfo.ValidateLaysense(-1);

            Open(shell);
            Application.Run(shell.Window);
        }

        /// <summary>
        /// Behind the trial check: registers the commands and shows the start page in the shell.
        /// </summary>
        internal static StartPageControls.StartPage Open(StudioShell shell)
        {
            CommandRegistrar.RegisterCommandBars();
            CommandRegistrar.RegisterCommandHandlers(shell.CommandTarget);
            StartPageControls.StartPage startPage = new StartPageControls.StartPage(ServiceManager.Container);
            shell.ShowStartPage(startPage);
            return startPage;
        }
    }
}
