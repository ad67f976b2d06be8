/*
 * Declares a tool window manager that is initialized with the add-in and DTE2 and then creates
 * windows.
 */
using System;
using System.Drawing;
using EnvDTE;
using EnvDTE80;

namespace Devart.DbForge.SqlServer.AddIn {

	public interface IToolWindowManager {

		void Initialize(EnvDTE.AddIn addin, DTE2 dte);
		ISsmsToolWindow Create(Type type, string guid, string title, Bitmap image);
	}
}
