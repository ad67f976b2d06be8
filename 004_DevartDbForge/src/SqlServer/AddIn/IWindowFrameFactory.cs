/*
 * Declares a COM-visible factory that creates window frame views and object explorers from a class
 * GUID, and editor views from an IVsTextView.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.TextManager.Interop;

namespace Devart.DbForge.SqlServer.AddIn {

	[Guid("0774A682-AE3D-46C9-8721-3EE3EEEEC8BB")]
	[Obfuscation(Exclude = true)]
	[ComVisible(true)]
	public interface IWindowFrameFactory {
		IWindowFrameView CreateWindowFrameView(Guid clsid);

		INavigableObjectExplorer CreateObjectExplorer(Guid clsid);
		ITextEditorView CreateEditorView(IVsTextView vsTextView);
	}
}
