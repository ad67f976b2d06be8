using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Extensibility;
using SqlStudio;

namespace Tests.AddIn {
   /// <summary>
   /// Starts the SSMS stand-in host with its servers.xml and loads the add-in, built with its SSMS library beside it.
   /// </summary>
   static class Ssms {
      public static readonly string AddInPath = typeof(Devart.DbForge.DataGeneration.SqlServer.AddIn.Connect).Assembly.Location;

      static Ssms() {
         ComActivation.ClassRegistry.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry.xml"));
      }

      public static HostWindow Start() {
         var host = new HostWindow(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers.xml"));
         host.Show();
         Application.DoEvents();
         return host;
      }

      public static IDTExtensibility2 StartWithAddIn(out HostWindow host) {
         host = Start();
         return host.LoadAddIn(AddInPath);
      }

      /// <summary>
      /// Expands the path of node texts ("localhost/Databases/Sales") and selects its last node.
      /// </summary>
      public static TreeNode Select(HostWindow host, string path) {
         TreeNodeCollection nodes = host.Tree.Nodes;
         TreeNode node = null;
         foreach (string text in path.Split('/')) {
            if (node != null)
               node.Expand();
            node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
            nodes = node.Nodes;
         }
         host.Tree.SelectedNode = node;
         return node;
      }

      /// <summary>
      /// Clicks a context-menu item of the selected node, given as "Data Generation/New Data Generation...".
      /// </summary>
      public static void Click(HostWindow host, string menuPath) {
         ToolStripItemCollection items = host.ContextMenuFor(host.Tree.SelectedNode).Items;
         ToolStripItem item = null;
         foreach (string text in menuPath.Split('/')) {
            item = items.Cast<ToolStripItem>().Single(i => i.Text == text);
            items = (item as ToolStripMenuItem)?.DropDownItems;
         }
         item.PerformClick();
      }

      public static void Close(HostWindow host) {
         host.Close();
         host.Dispose();
      }
   }
}
