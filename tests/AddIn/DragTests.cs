using System;
using System.IO;
using System.Windows.Forms;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using Xunit;

namespace Tests.AddIn {
   public class DragTests {
      /// <summary>
      /// WPF is not part of Mono: once hooked, a drag reaches the handler, whose WPF data object
      /// cannot load; the rest is followed through the code.
      /// </summary>
      [Fact]
      public void TheDragHandlerHooksTheExplorerTreesItemDrag() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            TreeNode database = Ssms.Select(host, "localhost/Databases/Sales");
            var drag = new object[] { new ItemDragEventArgs(MouseButtons.Left, database) };
            ReflectionUtils.InvokeVoid(host.Tree, "OnItemDrag", drag);
            addIn.Get<IIocContainer>("Container").Resolve<IObjectExplorerDragDropHandler>();
            Exception e = Record.Exception(() => ReflectionUtils.InvokeVoid(host.Tree, "OnItemDrag", drag));
            Assert.IsType<FileNotFoundException>(e);
            Assert.Contains("PresentationCore", e.Message);
         }
         finally {
            Ssms.Close(host);
         }
      }
   }
}
