// Stand-in for the maker's data-connection and explorer contracts (Devart.DbForge) and the shell's
// document contract (Devart.Shell.IOpenSqlDocumentProvider), as the add-in calls them.
using System;
using System.Collections.Generic;
using Devart.DbForge;

namespace Devart.DbForge
{
    public interface IDbObject
    {
        string GetAlterText(object options, object context);
    }

    public interface IDataConnectionSupport
    {
        string ConnectionString { get; }
    }

    public interface IDataConnection
    {
    }

    public interface IDataConnectionService
    {
        IDataConnection FindConnection(Guid providerId, string connectionString, string database);
    }

    public delegate void ConnectionEventHandler(object sender, EventArgs e);

    public interface IExplorerService
    {
        IDataConnection CurrentConnection { get; set; }
        Shell.IHierarchyWindow HierarchyWindow { get; }
        Shell.IWindow Window { get; }
        void RefreshNodes(IDataConnectionSupport connectionSupport, ICollection<string> paths);
        event Shell.DataObjectCreatedEventHandler DataObjectCreated;
        event ConnectionEventHandler CurrentConnectionChanged;
    }
}

namespace Devart.Shell
{
    public interface IOpenSqlDocumentProvider
    {
        void OpenSqlDocument(IDbObject obj, IDataConnectionSupport connection, string documentDatabase);
        void OpenSqlDocument(string text, IDataConnectionSupport connection);
        void OpenSqlDocument(string text, IDataConnectionSupport connection, string documentDatabase);
    }
}
