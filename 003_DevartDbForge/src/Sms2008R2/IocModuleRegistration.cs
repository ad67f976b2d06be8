/*
 * Registers this shell's object explorer services with the IoC container builder, mapping each
 * implementation to its interface, with SsmsObjectExplorerWrapper serving as
 * INavigableObjectExplorer. All of them use RegisterSingletone except the node extension, which
 * uses Register. ExplorerService is registered separately on ServiceManager.Container, cast to a
 * builder, and only when that container is not null.
 */
using Devart.DbForge.MSSMS.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.Shell;

namespace Devart.DbForge.Sms2008R2 {
	internal class IocModuleRegistration : IIocModuleRegistration {
		public void Register(IIocContainerBuilder builder) {
			IocContainerExtentions.RegisterSingletone<ObjectExplorerDragDropHandler, IObjectExplorerDragDropHandler>(builder);
			IocContainerExtentions.RegisterSingletone<ObjectExplorerMenuHandler, IObjectExplorerMenuHandler>(builder);
			IocContainerExtentions.RegisterSingletone<ObjectExplorerHelper, IObjectExplorerHelper>(builder);
			IocContainerExtentions.RegisterSingletone<ObjectExplorerNodeExtensionManager, IObjectExplorerNodeExtensionManager>(builder);
			IocContainerExtentions.RegisterSingletone<UrnStringBuilder, IUrnStringBuilder>(builder);
			IocContainerExtentions.Register<ObjectExplorerNodeExtension, INodeExtension>(builder);

			if (ServiceManager.Container != null)
				IocContainerExtentions.RegisterSingletone<ExplorerService, IExplorerService>((IIocContainerBuilder)ServiceManager.Container);

			IocContainerExtentions.RegisterSingletone<AddInOpenSqlDocument, IOpenSqlDocumentProvider>(builder);
			IocContainerExtentions.RegisterSingletone<SsmsObjectExplorerWrapper, INavigableObjectExplorer>(builder);
			IocContainerExtentions.RegisterSingletone<ObjectExplorerNavigable, INavigable>(builder);
			IocContainerExtentions.RegisterSingletone<ToolWindowManager, IToolWindowManager>(builder);
		}
	}
}
