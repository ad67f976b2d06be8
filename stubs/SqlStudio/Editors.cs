// Stand-in for the query-editor services of SQL Server Management Studio: the script factory that
// the host sets, and the connection-dialog helper that turns a connection string into connection info.
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    public static class ServiceCache
    {
        public static IScriptFactory ScriptFactory { get; set; }
    }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
    public enum ScriptType
    {
        Sql
    }

    public interface IScriptFactory
    {
        void CreateNewBlankScript(ScriptType scriptType, UIConnectionInfo connection, IDbConnection databaseConnection);
    }
}

namespace Microsoft.SqlServer.Management.UI.ConnectionDlg
{
    public static class UIConnectionInfoUtil
    {
        /// <summary>
        /// The id of a server type: its number in the first field of a Guid.
        /// </summary>
        public static Guid GetServerType(ServerType serverType)
        {
            return new Guid((int)serverType, 0, 0, new byte[8]);
        }

        public static UIConnectionInfo GetUIConnectionInfoFromConnectionString(string connectionString, Guid serverType)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            UIConnectionInfo info = new UIConnectionInfo();
            info.ServerType = serverType;
            info.ServerName = builder.DataSource;
            info.AuthenticationType = builder.IntegratedSecurity ? 0 : 1;
            info.UserName = builder.UserID;
            info.Password = builder.Password;
            if (!string.IsNullOrEmpty(builder.InitialCatalog))
                info.AdvancedOptions["DATABASE"] = builder.InitialCatalog;
            return info;
        }
    }
}
