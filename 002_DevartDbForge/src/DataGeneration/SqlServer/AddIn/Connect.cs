/*
 * Adds a "Data Generation" menu with a "New Data Generation..." item to database nodes in the
 * Object Explorer. A click passes the selected node's connection string and database name to a
 * data generation service reached through a COM object. The service wrapper is created on the
 * first click and kept for later clicks. On disconnection it is released before the base class
 * marks the add-in disconnected.
 */
using System;
using Devart.Shell;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.MSSMS.AddIn;
using Devart.DbForge.Wcf;

namespace Devart.DbForge.DataGeneration.SqlServer.AddIn
{
    /// <summary>
    /// The object for implementing an Add-in.
    /// </summary>
    /// <seealso class='IDTExtensibility2' />
    [Guid("71BF773D-C623-489B-A7CC-4FB4584571B9")]
    [ComVisible(true)]
    public class Connect : ConnectBase
    {
        public const string ApplicationName = "datageneratorsql.exe";
        private DbForgeServiceWrapper dbForgeService;

        protected override string ProductAssemblyName 
        {
            get { return ApplicationName; }
        }
        
        protected override void OnConnectionRoutine()
        {
            // Must run first: the base routine creates Container and registers the
            // version-specific services that the Resolve calls below need.
            base.OnConnectionRoutine();

            Bitmap commandBmp = Resource.AddInApp;
            IObjectExplorerMenuHandler helper = Container.Resolve<IObjectExplorerMenuHandler>();
            var datageneration = helper.AddMenuItem("Data Generation", commandBmp, NodeType.Database, null);

            Bitmap newGenerationBmp = Resource.AddInNewDG;
            helper.AddSubMenuItem(datageneration, "New Data Generation...", newGenerationBmp, OnGenerateData);

            helper.Start();
        }

        public override void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            if (dbForgeService != null)
            {
                dbForgeService.Dispose();
                // Clearing the field means a later click creates a fresh wrapper instead of
                // reusing a released COM object.
                dbForgeService = null;
            }
            base.OnDisconnection(disconnectMode, ref custom);
        }

        private void OnGenerateData(object sender, EventArgs e)
        {
            if (dbForgeService == null)
            {
                // If creation fails with this exception, the message is shown and the field stays
                // null, so the next click tries again; exceptions of other types are not caught
                // here.
                try
                {
                    dbForgeService = new DbForgeServiceWrapper(new Guid("BCB80E44-3FA0-4834-B06A-788D1A45C332"));
                }
                catch (InvalidComObjectException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }

            var helper = Container.Resolve<IObjectExplorerHelper>();
            IDbExplorerNode node = helper.GetSelectedNode();
            // With no selected node the click does nothing.
            if (node != null)
            {
                var service = (IDataGenerationFeature)dbForgeService.Service;
                service.GenerateData(((IDbExplorerNodeConnectionProperties)node).ConnectionString, node.DatabaseName);
            }
        }
    }
}
