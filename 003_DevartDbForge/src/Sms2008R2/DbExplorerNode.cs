/*
 * Holds the connection and object details of one Object Explorer node as plain settable
 * properties. It is what the helper returns for the selection and what the drag handler puts on
 * its drag data, and it can be copied with Clone.
 */
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;
using System;
using System.Windows.Forms;
using Dte = EnvDTE;

namespace Devart.DbForge.Sms2008R2
{
    class DbExplorerNode : IDbExplorerNode, IDbExplorerNodeConnectionProperties, ICloneable
    {
        public string ConnectionString { get; set; }

        public string InstanceName { get; set; }

        public string ServerName { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string DatabaseName { get; set; }

        public string ObjectName { get; set; }

        public bool IsDatabaseNode { get; set; }

        /// <summary>
        /// Copies every property into a new node. The strings are immutable, so later assignments
        /// to the copy or the original do not affect the other.
        /// </summary>
        public object Clone()
        {
            return new DbExplorerNode
            {
                ConnectionString = ConnectionString,
                InstanceName = InstanceName,
                DatabaseName = DatabaseName,
                ServerName = ServerName,
                User = User,
                Password = Password,
                ObjectName = ObjectName,
                IsDatabaseNode = IsDatabaseNode
            };
        }
    }
}
