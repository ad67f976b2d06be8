/*
 * Starts the host with the add-in loaded and checks that the add-in's container resolves each
 * listed SSMS-integration service. It also checks that the Data Generation menu appears, available
 * and enabled with a single New Data Generation item, on a database node but not on a table node
 * under it. The add-in is unloaded and the host closed even when an assertion fails.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using Xunit;

namespace Tests.AddIn {
   public class AddInLoadTests {
      [Fact]
      public void LoadRegistersTheSsmsServicesAndAddsDataGenerationToDatabaseNodesOnly() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            var container = addIn.Get<IIocContainer>("Container");
            foreach (Type service in new[] { typeof(IObjectExplorerDragDropHandler), typeof(IObjectExplorerMenuHandler),
               typeof(IObjectExplorerHelper), typeof(IObjectExplorerNodeExtensionManager), typeof(IUrnStringBuilder),
               typeof(INodeExtension), typeof(IOpenSqlDocumentProvider), typeof(INavigableObjectExplorer), typeof(INavigable),
               typeof(IToolWindowManager) })
               Assert.IsAssignableFrom(service, container.Resolve(service));

            Ssms.Select(host, "localhost/Databases/Sales");
            ToolStripMenuItem item = host.ContextMenuFor(host.Tree.SelectedNode).Items.OfType<ToolStripMenuItem>()
               .Single(i => i.Text == "Data Generation");
            // Available and Enabled reflect the state set when ContextMenuFor called
            // UpdateMenuCommandStatus on each handler item before converting it.
            Assert.True(item.Available && item.Enabled);
            Assert.Equal("New Data Generation...", Assert.Single(item.DropDownItems.Cast<ToolStripItem>()).Text);

            Ssms.Select(host, "localhost/Databases/Sales/Tables/dbo.Customers");
            Assert.DoesNotContain(host.ContextMenuFor(host.Tree.SelectedNode).Items.Cast<ToolStripItem>(), i => i.Text == "Data Generation");
         }
         finally {
            // Unloading runs in finally so the add-in is disconnected before the window closes.
            // The check after the block then confirms the add-in reports itself no longer
            // connected.
            host.UnloadAddIn();
            Ssms.Close(host);
         }
         Assert.False(((EnvDTE.AddIn)addIn).Connected);
      }
   }
}
