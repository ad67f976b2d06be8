/*
 * Checks that a node extension, resolved from the add-in's container and keyed by a URN built for
 * a database, changes the image index of the matching tree node while registered and restores it
 * when removed. The test covers a plain name, a name with an apostrophe and a named instance,
 * batching through BeginUpdate and EndUpdate, lookup by URN, and a refresh that redraws the node.
 */
using System.Drawing;
using System.Windows.Forms;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using Xunit;

namespace Tests.AddIn {
   public class NodeExtensionTests {
      [Fact]
      public void AnExtensionDecoratesTheNodeOfItsUrnUntilRemoved() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            var container = addIn.Get<IIocContainer>("Container");
            var manager = container.Resolve<IObjectExplorerNodeExtensionManager>();
            var urns = container.Resolve<IUrnStringBuilder>();
            TreeNode sales = Ssms.Select(host, "localhost/Databases/Sales");
            TreeNode quoted = Ssms.Select(host, "localhost/Databases/O'Neil");
            TreeNode reports = Ssms.Select(host, "localhost\\Reports/Databases/Reports");
            // The undecorated index is the baseline every later check compares against.
            int original = sales.ImageIndex;

            var extension = container.Resolve<INodeExtension>();
            extension.Urn = urns.BuildDatabaseUrn("localhost", "Sales");
            extension.Image = new Bitmap(16, 16);
            var second = container.Resolve<INodeExtension>();
            second.Urn = urns.BuildDatabaseUrn("localhost", "O'Neil");
            second.Image = new Bitmap(16, 16);
            var third = container.Resolve<INodeExtension>();
            third.Urn = urns.BuildDatabaseUrn("localhost\\Reports", "Reports");
            // third shares second's bitmap, so one image serves two extensions.
            third.Image = second.Image;
            manager.AddExtension(extension);
            int decorated = sales.ImageIndex;
            Assert.NotEqual(original, decorated);
            // Extensions added inside the batch still decorate their nodes once EndUpdate runs.
            manager.BeginUpdate();
            manager.AddExtension(second);
            manager.AddExtension(third);
            manager.EndUpdate();
            Assert.NotEqual(original, quoted.ImageIndex);
            Assert.NotEqual(original, reports.ImageIndex);
            // FindExtension finds second by this literal, so the builder writes O'Neil with the
            // apostrophe doubled.
            Assert.Same(second, manager.FindExtension("Server[@Name='localhost']/Database[@Name='O''Neil']"));

            host.Tree.SelectedNode = sales;
            // Right after the refresh the node shows the plain image; the decoration comes back
            // later, hence the pump.
            Ssms.Click(host, "Refresh");
            Assert.Equal(original, sales.ImageIndex);
            Ui.Pump(() => sales.ImageIndex == decorated);
            Assert.Equal(decorated, sales.ImageIndex);

            manager.RemoveExtension(extension);
            Assert.Equal(original, sales.ImageIndex);
            Assert.Null(manager.FindExtension(extension.Urn));
            // Clear inside a batch also removes third, and removing second after Clear is
            // accepted.
            manager.BeginUpdate();
            manager.Clear();
            manager.RemoveExtension(second);
            manager.EndUpdate();
            Assert.Equal((original, original), (quoted.ImageIndex, reports.ImageIndex));
            Assert.Null(manager.FindExtension(third.Urn));
         }
         finally {
            Ssms.Close(host);
         }
      }
   }
}
