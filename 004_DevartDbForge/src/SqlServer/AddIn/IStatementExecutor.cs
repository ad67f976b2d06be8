/*
 * Declares a COM-visible executor that reports whether it is executing and takes statement text
 * with a Rectangle text span.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Devart.DbForge.SqlServer.AddIn {

	[Guid("B17B52D3-FE55-4EDE-B5B4-26A669374BF4")]
	[Obfuscation(Exclude = true)]
	[ComVisible(true)]
	public interface IStatementExecutor {
		bool IsExecuting { get; }
		void ExecuteStatement(string statementText, Rectangle textSpan);
	}
}
