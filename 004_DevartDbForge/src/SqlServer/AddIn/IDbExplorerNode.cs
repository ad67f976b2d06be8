/*
 * Declares an explorer node: its database, object name and whether it is a database node, plus
 * connection details from IDbExplorerNodeConnectionProperties.
 */
namespace Devart.DbForge.SqlServer.AddIn{
    public interface IDbExplorerNode : IDbExplorerNodeConnectionProperties{
        string DatabaseName { get; }
        string ObjectName { get; }
        bool IsDatabaseNode { get; }
    }

    public interface IDbExplorerNodeConnectionProperties{
        string ConnectionString { get; }
        string InstanceName { get; }
        string ServerName { get; }
        string User { get; }
        string Password { get; }
    }
}
