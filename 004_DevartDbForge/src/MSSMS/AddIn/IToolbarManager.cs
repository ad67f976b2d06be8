/*
 * Declares adding a button for a command to a named command bar.
 */
using System.Drawing;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace Devart.DbForge.MSSMS.AddIn {

	public interface IToolbarManager {
		CommandBarButton AddToolBarButton(Command command, string commandBar, string caption, Image commandImage);
	}
}
