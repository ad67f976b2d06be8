/*
 * Declares a COM-visible editor wrapper: it toggles preferences, returns language info and the
 * IVsTextView, and classifies the token at a position, returning its start and end indexes.
 */
using System.Runtime.InteropServices;
using System.Reflection;

using Microsoft.VisualStudio.TextManager.Interop;

namespace Devart.DbForge.SqlServer.AddIn {

	[Guid("31B91C80-D159-40E2-A353-D63FD299616A")]
	[ComVisible(true)]
	[Obfuscation(Exclude = true)]
	public interface ITextEditorView {
		void SetPreferences(bool enable);
		IVsLanguageInfo GetLanguageInfo();
		IVsTextView GetTextView();
		VsTokenType GetTokenType(int x, int y, out int startIndex, out int endIndex);
	}

}
