/*
 * Exercises two add-in services on a started host. The tool-window manager must return the same
 * window for a repeated type and id, and host one view instance on a document tab. The SQL
 * document provider opens a query tab bound to a connection, database and text. The nested classes
 * supply the least each service needs: a view, a connection string, and an object whose alter
 * script becomes the text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using SqlStudio;
using Xunit;

namespace Tests.AddIn {
   public class WindowTests {
      public class SampleView : UserControl, IAddinView {
         public INotifyPropertyChanged ViewModel { get; set; }
      }

      class Connection : IDataConnectionSupport {
         public string ConnectionString { get { return "Data Source=localhost;Integrated Security=True;Connect Timeout=1"; } }
      }

      class Procedure : IDbObject {
         public string GetAlterText(object options, object context) { return "ALTER PROCEDURE dbo.GetCustomers AS SELECT 1"; }
      }

      [Fact]
      public void ToolWindowHostsOneViewPerType() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            var windows = addIn.Get<IIocContainer>("Container").Resolve<IToolWindowManager>();
            // The id string keys the window; the second Create below reuses it.
            ISsmsToolWindow window = windows.Create(typeof(SampleView), "{6C1F0E3A-2B4D-4F5E-8A9B-0C1D2E3F4A5B}", "Sample", new Bitmap(16, 16));
            // The repeated call returns the first window even with a null image.
            Assert.Same(window, windows.Create(typeof(SampleView), "{6C1F0E3A-2B4D-4F5E-8A9B-0C1D2E3F4A5B}", "Sample", null));
            TabPage page = host.Documents.TabPages.Cast<TabPage>().Single(p => p.Text == "Sample");
            // The view the window returns is the very control placed on the tab page.
            Assert.Same(page.Controls[0], Assert.IsType<SampleView>(window.GetView()));

            // Clearing the selection first makes the effect of Activate visible.
            host.Documents.SelectedTab = null;
            window.Activate();
            Assert.Same(page, host.Documents.SelectedTab);
         }
         finally {
            Ssms.Close(host);
         }
      }

      [Fact]
      public void QueryWindowOpensOnTheConnectionWithTheDatabaseAndText() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            var documents = addIn.Get<IIocContainer>("Container").Resolve<IOpenSqlDocumentProvider>();
            // The server name is read from the connection string, and the database and text are
            // taken as given.
            documents.OpenSqlDocument("SELECT 1", new Connection(), "Sales");
            var query = (QueryDocument)host.Documents.SelectedTab.Tag;
            Assert.Equal(("localhost", "Sales", "SELECT 1"), (query.Connection.ServerName, query.Database, query.Editor.Text));

            // Given an object, the text comes from GetAlterText, and a null database leaves
            // Database empty.
            documents.OpenSqlDocument(new Procedure(), new Connection(), null);
            query = (QueryDocument)host.Documents.SelectedTab.Tag;
            Assert.Equal(("", "ALTER PROCEDURE dbo.GetCustomers AS SELECT 1"), (query.Database, query.Editor.Text));
         }
         finally {
            Ssms.Close(host);
         }
      }
   }
}
