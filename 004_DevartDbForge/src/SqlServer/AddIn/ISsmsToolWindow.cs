/*
 * Declares a tool window that exposes its add-in view and can be activated.
 */
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.DbForge.SqlServer.AddIn {
	public interface ISsmsToolWindow {

		IAddinView GetView();
		void Activate();

	}
}
