/*
 * Drives the navigation service against a started host window. Each test builds a chained path,
 * asks the resolved INavigable to navigate, and waits for the result, which may come back later
 * through a callback. It then checks the returned status and the tree node now selected. xUnit
 * makes a new instance for each test, so the constructor starts a fresh host and resolves the
 * container and navigable, and Dispose closes that host. The last test checks that explorer event
 * handlers are each removed by their own cookie.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using SqlStudio;
using Xunit;

namespace Tests.AddIn {
   public class NavigationTests : IDisposable {
      /// <summary>
      /// This string is both the first path step and the server the tree must know; Connect
      /// Timeout=2 keeps a connection attempt to two seconds.
      /// </summary>
      const string Server = "Data Source=localhost;Integrated Security=True;Connect Timeout=2";
      readonly HostWindow host;
      readonly IIocContainer container;
      readonly INavigable navigable;

      public NavigationTests() {
         // host comes back through out, so Dispose can close the same window later.
         var addIn = Ssms.StartWithAddIn(out host);
         container = addIn.Get<IIocContainer>("Container");
         navigable = container.Resolve<INavigable>();
      }

      /// <summary>
      /// Runs after every test, so no host outlives the test that started it.
      /// </summary>
      public void Dispose() {
         Ssms.Close(host);
      }

      /// <summary>
      /// A path rooted at NavigationRoot.ServerDbObject: the server's connection string, then
      /// pairs of object type and name.
      /// </summary>
      static NavigationPath Path(string server, params string[] typesAndNames) {
         // The root carries only the root kind, and every value hangs below it as a single chain:
         // each new node becomes the parent of the next.
         var root = new NavigationPath("NavigationRoot.ServerDbObject");
         NavigationPath step = root;
         // The server is prepended, so in values the types sit at odd indexes and the names at
         // even ones.
         string[] values = new[] { server }.Concat(typesAndNames).ToArray();
         for (int index = 0; index < values.Length; index++) {
            string value = values[index];
            // Odd indexes get the PathObjectType tag, and index 0 and the names get null; for
            // example Path(s, "Database", "Sales") gives root, s (null), Database (tag), Sales
            // (null).
            var next = new NavigationPath(value, index > 0 && index % 2 == 1 ? "PathObjectType" : null);
            step.NextPathes.Add(next);
            step = next;
         }
         return root;
      }

      /// <summary>
      /// Navigate either finishes at once or returns OperationNotComplete and delivers the result
      /// through the callback later; only the second case waits.
      /// </summary>
      NavigationResult NavigateAndWait(NavigationPath path) {
         NavigationResult completed = null;
         // completed is captured by the lambda, so the callback can set it after Navigate has
         // returned.
         NavigationResult started = navigable.Navigate(path, (sender, e) => completed = e.Result);
         if (started.Status != NavigationStatus.OperationNotComplete)
            return started;
         // Waits until the callback has stored a result, which is then returned in place of the
         // started status.
         Ui.Pump(() => completed != null);
         return completed;
      }

      /// <summary>
      /// Each row gives the expected tree path and then type/name pairs; the last row reaches
      /// dbo-less sales.Orders through a separate Schema step.
      /// </summary>
      [Theory]
      [InlineData("localhost/Databases/Sales/Tables/dbo.Customers", "Database", "Sales", "Table", "dbo.Customers")]
      [InlineData("localhost/Databases/Sales/Programmability/Stored Procedures/dbo.GetCustomers", "Database", "Sales", "Procedure", "dbo.GetCustomers")]
      [InlineData("localhost/Databases/Sales/Programmability/Functions/dbo.OrderTotal", "Database", "Sales", "Function", "dbo.OrderTotal")]
      [InlineData("localhost/Databases/Sales/Tables/sales.Orders", "Database", "Sales", "Schema", "sales", "Table", "Orders")]
      public void NavigatesToTheNodeAndSelectsIt(string expected, params string[] typesAndNames) {
         NavigationResult result = NavigateAndWait(Path(Server, typesAndNames));
         Assert.Equal(NavigationStatus.Success, result.Status);
         // FullPath joins node texts with backslashes here, so they are turned into slashes to
         // match the rows.
         Assert.Equal(expected, host.Tree.SelectedNode.FullPath.Replace('\\', '/'));
      }

      [Fact]
      public void ReportsErrorsAndRefusesWhatItCannotNavigate() {
         // A path with a different root kind is refused before any navigation is tried.
         Assert.False(navigable.IsPathSupported(new NavigationPath("NavigationRoot.Other")));
         Assert.True(navigable.IsPathSupported(Path(Server)));

         // An unknown server gives Error with an explanatory message rather than throwing.
         NavigationResult unknown = NavigateAndWait(Path("Data Source=elsewhere", "Database", "Sales"));
         Assert.Equal(NavigationStatus.Error, unknown.Status);
         Assert.Contains("Object Explorer", unknown.Message);

         // A missing object under a known database also ends in Error.
         Assert.Equal(NavigationStatus.Error, NavigateAndWait(Path(Server, "Database", "Sales", "Table", "dbo.Missing")).Status);

         // Trace output is captured around the linked-server path, which ends on a type with no
         // name, to show it fails without writing anything to Trace.
         var traced = new StringWriter();
         var listener = new TextWriterTraceListener(traced);
         Trace.Listeners.Add(listener);
         try {
            Assert.Equal(NavigationStatus.Error, NavigateAndWait(Path(Server, "Server", "Linked", "Database", "Catalog", "Table")).Status);
         }
         finally {
            Trace.Listeners.Remove(listener);
         }
         Assert.Equal("", traced.ToString());

         NavigationResult first = null;
         // While this first navigation is still pending, a second request returns
         // UnhandledException at once, and the first still completes with Success afterwards.
         Assert.Equal(NavigationStatus.OperationNotComplete, navigable.Navigate(Path(Server, "Database", "Sales"), (sender, e) => first = e.Result).Status);
         Assert.Equal(NavigationStatus.UnhandledException, navigable.Navigate(Path(Server, "Database", "Sales"), null).Status);
         Ui.Pump(() => first != null);
         Assert.Equal(NavigationStatus.Success, first.Status);
      }

      /// <summary>
      /// Counts UpdateFinished calls so the test can tell which handlers stayed advised.
      /// </summary>
      class Updates : INavigableObjectExplorerEvents {
         public int Count;
         public void UpdateFinished() => Count++;
      }

      [Fact]
      public void EachHandlerIsUnadvisedByItsOwnCookie() {
         NavigateAndWait(Path(Server, "Database", "Sales"));
         var explorer = container.Resolve<INavigableObjectExplorer>();
         Updates first = new Updates(), second = new Updates(), third = new Updates();
         // Three handlers are advised and the first two removed in order; removal by position or
         // of the wrong entry would leave one of the first two counting or silence the third.
         explorer.Advise(first, out uint firstCookie);
         explorer.Advise(second, out uint secondCookie);
         explorer.Advise(third, out uint thirdCookie);
         explorer.Unadvise(firstCookie);
         explorer.Unadvise(secondCookie);

         // Refreshing the server node raises the update event, which only the third handler may
         // receive.
         Ssms.Select(host, "localhost");
         Ssms.Click(host, "Refresh");
         Assert.Equal((0, 0), (first.Count, second.Count));
         Assert.NotEqual(0, third.Count);
      }
   }
}
