/*
 * Checks what the add-in's IObjectExplorerHelper reports for the selected Object Explorer node:
 * server, instance, database, credentials, connection string and whether it is a database node. It
 * also checks that the shell's IExplorerService finds the current connection through an
 * IDataConnectionService registered in a ShellContainer that is installed as
 * ServiceManager.Container before the add-in starts.
 */
using System;
using Devart.DbForge;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using Xunit;

namespace Tests.AddIn {
   public class ExplorerSelectionTests {
      [Fact]
      public void SelectedNodeGivesItsServerDatabaseAndCredentials() {
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            var helper = addIn.Get<IIocContainer>("Container").Resolve<IObjectExplorerHelper>();
            // Nothing has been selected yet, so the helper gives null rather than a node.
            Assert.Null(helper.GetSelectedNode());

            Ssms.Select(host, "localhost/Databases/Sales");
            IDbExplorerNode node = helper.GetSelectedNode();
            Assert.True(node.IsDatabaseNode);
            // On the default instance the server and instance names are both localhost, and with
            // no user or password the connection string uses integrated security.
            Assert.Equal(("localhost", "localhost", "Sales", null, null), (node.ServerName, node.InstanceName, node.DatabaseName, node.User, node.Password));
            Assert.Contains("Integrated Security=True", node.ConnectionString);

            // A named instance: the server name keeps the backslash part, and this server's node
            // carries the login reporter with password reporter.
            Ssms.Select(host, "localhost\\Reports/Databases/Reports");
            node = helper.GetSelectedNode();
            Assert.True(node.IsDatabaseNode);
            Assert.Equal(("localhost\\Reports", "Reports", "reporter", "reporter"), (node.ServerName, node.DatabaseName, node.User, node.Password));

            Ssms.Select(host, "localhost");
            Assert.False(helper.GetSelectedNode().IsDatabaseNode);
            // A table node is not a database node but still reports the database it lies under.
            Ssms.Select(host, "localhost/Databases/Sales/Tables/dbo.Customers");
            node = helper.GetSelectedNode();
            Assert.False(node.IsDatabaseNode);
            Assert.Equal("Sales", node.DatabaseName);
         }
         finally {
            Ssms.Close(host);
         }
      }

      /// <summary>
      /// Returns the same Found connection for every lookup. It records the connection string only
      /// when asked with the SQL provider id and records null otherwise; the fields are static so
      /// the test can read them though the shell creates the instance.
      /// </summary>
      class Connections : IDataConnectionService {
         public static readonly IDataConnection Found = new Connection();
         public static string AskedFor;

         public IDataConnection FindConnection(Guid providerId, string connectionString, string database) {
            AskedFor = providerId == Constants.SqlProviderId ? connectionString : null;
            return Found;
         }

         class Connection : IDataConnection { }
      }

      [Fact]
      public void CurrentConnectionIsFoundByTheShellsConnectionService() {
         var shell = new ShellContainer();
         // Registered and installed as ServiceManager.Container before the add-in starts, so the
         // shell's services can reach Connections.
         shell.RegisterSingletone(typeof(Connections), typeof(IDataConnectionService));
         ServiceManager.Container = shell;
         var addIn = Ssms.StartWithAddIn(out var host);
         try {
            // The type of the helper resolved from the add-in's container is then registered in
            // the shell's SQL-provider container, giving the shell side the same kind of helper
            // for the selected node.
            var helper = addIn.Get<IIocContainer>("Container").Resolve<IObjectExplorerHelper>();
            ((IIocContainerBuilder)shell[Constants.SqlProviderId]).RegisterSingletone(helper.GetType(), typeof(IObjectExplorerHelper));
            var explorer = shell.Resolve<IExplorerService>();

            Ssms.Select(host, "localhost/Databases/Sales");
            Assert.Same(Connections.Found, explorer.CurrentConnection);
            // Equality with the node's connection string shows the lookup used the SQL provider
            // id, since any other id records null.
            Assert.Equal(helper.GetSelectedNode().ConnectionString, Connections.AskedFor);
         }
         finally {
            // Reset in finally so later tests do not see this shell as the global container.
            ServiceManager.Container = null;
            Ssms.Close(host);
         }
      }
   }
}
