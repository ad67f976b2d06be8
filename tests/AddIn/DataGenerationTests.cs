/*
 * Checks the New Data Generation command on a database node. Each click adds a request to
 * DataGenerationService naming the database, with a localhost integrated-security connection
 * string. The add-in keeps one dbForgeService wrapper across clicks, and unloading clears both
 * that field and the wrapper's comObject. A second test shows the command adds no request when no
 * node is selected.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.Wcf;
using Xunit;

namespace Tests.AddIn {
   public class DataGenerationTests {
      [Fact]
      public void NewDataGenerationSendsTheDatabaseNodeToTheServiceAndReleasesItOnDisconnection() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            Ssms.Select(host, "localhost/Databases/Sales");
            // Counted before the first click so the final check can prove exactly two requests
            // were added.
            int before = DataGenerationService.Requests.Count;
            Ssms.Click(host, "Data Generation/New Data Generation...");
            string request = DataGenerationService.Requests.Last();
            Assert.StartsWith("Sales on ", request);
            Assert.Contains("Data Source=localhost;", request);
            Assert.Contains("Integrated Security=True", request);

            object wrapper = addIn.Get<object>("dbForgeService");
            Ssms.Click(host, "Data Generation/New Data Generation...");
            // The same wrapper object after the second click shows it is created once and reused,
            // not rebuilt per command.
            Assert.Same(wrapper, addIn.Get<object>("dbForgeService"));
            Assert.Equal(before + 2, DataGenerationService.Requests.Count);

            // Confirming the wrapper holds a COM object before unloading is what gives the
            // following null checks their meaning: disconnection released it.
            Assert.True(Marshal.IsComObject(wrapper.Get<object>("Service")));
            host.UnloadAddIn();
            Assert.Null(addIn.Get<object>("dbForgeService"));
            Assert.Null(wrapper.Get<object>("comObject"));
         }
         finally {
            Ssms.Close(host);
         }
      }

      [Fact]
      public void NewDataGenerationWithNoSelectedNodeDoesNothing() {
         Ssms.StartWithAddIn(out var host);
         try {
            Ssms.Select(host, "localhost/Databases/Sales");
            // The menu is built while the database node is selected and the selection is then
            // cleared, so the click reaches the command with no node selected.
            var menu = host.ContextMenuFor(host.Tree.SelectedNode);
            host.Tree.SelectedNode = null;
            int before = DataGenerationService.Requests.Count;
            menu.Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Text == "Data Generation").DropDownItems[0].PerformClick();
            Assert.Equal(before, DataGenerationService.Requests.Count);
         }
         finally {
            Ssms.Close(host);
         }
      }
   }
}
