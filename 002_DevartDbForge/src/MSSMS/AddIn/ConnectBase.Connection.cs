using System;
using EnvDTE80;
using Extensibility;
using Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.Vs;
using Devart.Shell;

namespace Devart.DbForge.MSSMS.AddIn
{
    public abstract partial class ConnectBase
    {
        /// <summary>
        /// Implements the <see cref="IDTExtensibility2.OnConnection"/> method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <param name="Application">Root object of the host application.</param>
        /// <param name="ConnectMode">Describes how the Add-in is being loaded.</param>
        /// <param name="AddInInst">Object representing this Add-in.</param>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        public virtual void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            DTE = (DTE2)Application;
            AddInInstance = (EnvDTE.AddIn)AddInInst;
            // Every explorer service reaches the host through this provider.
            ServicesSupplier.Dte = DTE;
            Connected = true;
            OnConnectionRoutine();
            // Tool windows are created for this add-in in this host; the manager must know both first.
            Container.Resolve<IToolWindowManager>().Initialize(AddInInstance, DTE);
        }
    }
}
