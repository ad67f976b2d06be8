using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.CompilerServices;
using Devart.Shell;
using Xunit.Sdk;

namespace Tests.App {
   /// <summary>
   /// Runs a test in an application domain made by executing App.exe, so that App.exe is the entry
   /// assembly there, as when the application runs (its lists read images from the entry assembly).
   /// The start in that domain ends in the trial check; the tests begin behind it.
   /// </summary>
   public class InApp : MarshalByRefObject {
      const string DomainName = "App";
      static AppDomain domain;
      static Exception startEnd;
      static bool openedAtStart;

      /// <summary>
      /// The exception that ended the start of App.exe in the application's domain.
      /// </summary>
      public static Exception StartEnd {
         get {
            Domain();
            return startEnd;
         }
      }

      /// <summary>
      /// Whether the start of App.exe registered a command or showed a page, which only the
      /// application opened behind the trial check does.
      /// </summary>
      public static bool OpenedAtStart {
         get {
            Domain();
            return openedAtStart;
         }
      }

      static AppDomain Domain() {
         if (domain == null) {
            domain = AppDomain.CreateDomain(DomainName, null, AppDomain.CurrentDomain.SetupInformation);
            var runner = (InApp)domain.CreateInstanceAndUnwrap(typeof(InApp).Assembly.FullName, typeof(InApp).FullName);
            runner.EndMessageLoops(true);
            try {
               domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.exe"));
            }
            catch (Exception e) {
               startEnd = e;
            }
            runner.EndMessageLoops(false);
            openedAtStart = runner.Opened();
         }
         return domain;
      }

      /// <summary>
      /// While set, a message loop that the start reaches ends at once instead of keeping the test.
      /// </summary>
      public void EndMessageLoops(bool end) {
         if (end)
            Application.Idle += ExitLoop;
         else
            Application.Idle -= ExitLoop;
      }

      static void ExitLoop(object sender, EventArgs e) => Application.ExitThread();

      public bool Opened() =>
         ServiceManager.Commands.FindCommand("Standard", "NewSql") != null || ((StudioShell)ServiceManager.Shell).Documents.TabCount > 0;

      /// <summary>
      /// Runs the calling test method in the application's domain and returns true; inside that
      /// domain it returns false, so the test body runs there.
      /// </summary>
      public static bool Run(object test, object[] arguments = null, [CallerMemberName] string method = null) {
         if (AppDomain.CurrentDomain.FriendlyName == DomainName)
            return false;
         var runner = (InApp)Domain().CreateInstanceAndUnwrap(typeof(InApp).Assembly.FullName, typeof(InApp).FullName);
         string failure = runner.Invoke(test.GetType().FullName, method, arguments);
         if (failure != null)
            throw new XunitException(failure);
         return true;
      }

      public string Invoke(string typeName, string method, object[] arguments) {
         object test = Activator.CreateInstance(typeof(InApp).Assembly.GetType(typeName));
         try {
            test.GetType().GetMethod(method).Invoke(test, arguments);
            return null;
         }
         catch (TargetInvocationException e) {
            return e.InnerException.ToString();
         }
         finally {
            (test as IDisposable)?.Dispose();
         }
      }
   }

   /// <summary>
   /// The shell stand-in as the start sets it up before the trial check (product info, error handler),
   /// with settings the test writes and a recent-files list of its own.
   /// </summary>
   public sealed class TestShell : IDisposable {
      public readonly string Folder = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
      public readonly StudioShell Shell;

      public TestShell(string extraSettings = "", string startupAction = "ShowStartPage", int mruItemsCount = 10) {
         Directory.CreateDirectory(Folder);
         File.WriteAllText(Path.Combine(Folder, "shell.xml"), "<shell><recentFiles file='recent.txt'/>"
            + "<option group='Shell' name='StartupAction' type='Devart.Shell.StartupAction, Devart.Shell' value='" + startupAction + "'/>"
            + "<option group='Shell' name='MruItemsCount' type='System.Int32' value='" + mruItemsCount + "'/>"
            + "<provider name='SqlServer'/><category id='6F2B9E14-3C7A-4D85-A1E0-92B4C5D7E836' name='Test data'/>"
            + "<connection>Data Source=localhost;User ID=sa;Password=secret</connection>" + extraSettings + "</shell>");
         Shell = new StudioShell(Path.Combine(Folder, "shell.xml"));
         Shell.ProductInfo = new Licensing.LicensedProductInfo();
         Shell.ErrorHandler = new ErrorReporting.ErrorReportHandler();
      }

      public string RecentList => Path.Combine(Folder, "recent.txt");

      /// <summary>
      /// Opens the application behind the check and shows the shell window.
      /// </summary>
      internal StartPageControls.StartPage Open() {
         var page = global::App.Program.Open(Shell);
         Shell.Window.Show();
         Ui.Pump();
         return page;
      }

      public void Dispose() {
         Shell.Dispose();
         Directory.Delete(Folder, true);
      }
   }
}
