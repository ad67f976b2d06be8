using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Tests {
   /// <summary>
   /// Drives the Windows Forms parts of a test on the test's own thread.
   /// </summary>
   static class Ui {
      /// <summary>
      /// Runs the UI thread's pending messages, then until the condition holds, for seconds at most.
      /// </summary>
      public static void Pump(Func<bool> until = null, double seconds = 10) {
         var end = DateTime.Now.AddSeconds(seconds);
         do {
            Application.DoEvents();
            System.Threading.Thread.Sleep(5);
         } while (until != null && !until() && DateTime.Now < end);
         Application.DoEvents();
      }

      /// <summary>
      /// The open window with that title.
      /// </summary>
      public static Form Window(string text) => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == text);

      public static string Message() => Window("Error")?.Controls.OfType<Label>().Single().Text;

      public static void CloseMessages() {
         foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Error" || f.Text == "New Connection").ToList())
            form.Close();
      }

      public static void Click(Control control, Point point, string handler = "OnMouseClick") =>
         Devart.DbForge.SqlComplete.AddIn.ReflectionUtils.InvokeVoid(control, handler, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
   }
}
