/*
 * Declares building URN strings for a database, or for a table on a server.
 */
namespace Devart.DbForge.SqlServer.AddIn{
    public interface IUrnStringBuilder{
        string BuildDatabaseUrn(string serverName, string databaseName);
        string BuildTableUrn(string serverName, string databaseName, string tableName);
    }
}
