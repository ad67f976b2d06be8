/*
 * Answers the add-in's question "which connection is current" for Object Explorer. The getter
 * reads the selected node through the resolved helper and looks up a registered connection by that
 * node's connection string. A flag makes a read that re-enters the getter return null. The other
 * interface members are minimal: both window properties return null, and setting the connection or
 * calling RefreshNodes throws NotSupportedException.
 */
using Devart.DbForge.SqlServer.AddIn;
using System;
using System.Collections.Generic;

namespace Devart.DbForge.Sms2008R2
{
    /// <summary>
    /// Implementation of IExplorerService to allow navigation related services like getting current connection from Object Explorer,
    /// selecting specific nodes in Object Explorer etc.
    /// </summary>
    class ExplorerService : IExplorerService
    {
        /// <summary>
        /// Resolved once, in the constructor, from the container registered for the SQL provider
        /// id.
        /// </summary>
        IObjectExplorerHelper helper;

        /// <summary>
        /// True only while the getter is running. A read that re-enters the getter sees it set and
        /// gets null.
        /// </summary>
        bool connectionFinding = false;

        public ExplorerService()
        {
            helper = Devart.Shell.IocContainerExtentions.Resolve<IObjectExplorerHelper>(Devart.Shell.ServiceManager.GetContainer(Devart.Shell.Constants.SqlProviderId));
        }
        #region IExplorerService Members

        public IDataConnection CurrentConnection
        {
            get
            {
                if (connectionFinding)
                    return null;

                connectionFinding = true;  

                IDataConnection connection = null;

                try
                {
                    IDbExplorerNode selectedNode = helper.GetSelectedNode();
                    // The selected node must also implement IDbExplorerNodeConnectionProperties or
                    // the cast throws. The DbExplorerNode built by the helper does. With no
                    // selection the result stays null.
                    if (selectedNode != null)
                        connection = Shell.ServiceManager.GetService<IDataConnectionService>()
                                        .FindConnection(Shell.Constants.SqlProviderId, ((IDbExplorerNodeConnectionProperties)selectedNode).ConnectionString, "");
                }
                finally
                {
                    // Flag is cleared even if reading the selection or the lookup throws, so later
                    // reads still work.
                    connectionFinding = false;
                }

                return connection;
            }
            
            set {throw new NotSupportedException();}
        }

        public Shell.IHierarchyWindow HierarchyWindow
        {
            get { return null; }
        }

        public Shell.IWindow Window
        {
            get { return null; }
        }

        public void RefreshNodes(IDataConnectionSupport connectionSupport, System.Collections.Generic.ICollection<string> paths)
        {
            throw new NotSupportedException();
        }

        public event Shell.DataObjectCreatedEventHandler DataObjectCreated;

        public event ConnectionEventHandler CurrentConnectionChanged;

        #endregion
    }
}
