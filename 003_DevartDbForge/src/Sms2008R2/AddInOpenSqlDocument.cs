/*
 * Opens a new blank SQL query window in the host and types SQL into it. The SQL is either given
 * text or an object's alter script. Every overload ends in the three-argument OpenSqlDocument,
 * which builds the new window's connection info from the supplied connection string, optionally
 * switched to another database.
 */
using Devart.Shell;
using System.Windows;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using System.Data.SqlClient;
using Devart.DbForge.Vs;

namespace Devart.DbForge.Sms2008R2
{
    class AddInOpenSqlDocument : IOpenSqlDocumentProvider
    {
        #region IOpenSqlDocumentProvider Members

        public void OpenSqlDocument(IDbObject obj, IDataConnectionSupport connection, string documentDatabas)
        {
            // Both arguments of GetAlterText are null, and the resulting script opens against
            // documentDatabas.
            this.OpenSqlDocument(obj.GetAlterText(null, null), connection, documentDatabas);
        }

        public void OpenSqlDocument(string text, IDataConnectionSupport connection)
        {
            this.OpenSqlDocument(text, connection, null);
        }

        public void OpenSqlDocument(string text, IDataConnectionSupport connection, string documentDatabase)
        {
            EnvDTE80.DTE2 dte = ServicesSupplier.Dte;
            EnvDTE.Document window = null;
            IScriptFactory factory = ServiceCache.ScriptFactory;
            // Without a script factory no window opens, window stays null, and the text is
            // silently dropped.
            if (factory != null)
            {
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                // A null or empty name keeps whatever database the connection string already
                // names.
                if (!string.IsNullOrEmpty(documentDatabase))
                    sqlConnectionStringBuilder["database"] = documentDatabase;

                Microsoft.SqlServer.Management.Smo.RegSvrEnum.UIConnectionInfo ci =
                    Microsoft.SqlServer.Management.UI.ConnectionDlg.UIConnectionInfoUtil.GetUIConnectionInfoFromConnectionString(
                        sqlConnectionStringBuilder.ConnectionString,
                        Microsoft.SqlServer.Management.UI.ConnectionDlg.UIConnectionInfoUtil.GetServerType(Microsoft.SqlServer.Management.Common.ServerType.DatabaseEngine));


                SqlConnection c = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);
                // A SqlException from Open is swallowed, so the script window is still created and
                // is handed the connection in whatever state it is in.
                try
                {
                    c.Open();
                }
                catch (SqlException)
                {}

                factory.CreateNewBlankScript(ScriptType.Sql, ci, c);
                // The newly created script window is taken to be the DTE's active document right
                // after creation; the text is then inserted at its selection, collapsing it to the
                // end.
                window = dte.ActiveDocument;
            }

            if (window != null)
            {
                EnvDTE.TextSelection textSelection = window.Selection as EnvDTE.TextSelection;
                textSelection.Insert(text, (int)EnvDTE.vsInsertFlags.vsInsertFlagsCollapseToEnd);
            }
        }

        #endregion
    }
}
