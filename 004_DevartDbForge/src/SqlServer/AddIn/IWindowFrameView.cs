/*
 * Declares a COM-visible view bound to an IVsWindowFrame, initialized with a flag saying whether
 * its connection may change. It reports its connection kind, gets and sets the current database,
 * returns the connection string, creates executors for text views, and registers event handlers
 * under a cookie that is later passed back to unadvise.
 */
using System.Reflection;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.DbForge.SqlServer.AddIn {

	public enum ViewConnectionType {
		None,
		Native,
		Custom
	}

	[Guid("E283C540-517F-4A6A-BB3A-E557BD8CC811")]
	[ComVisible(true)]
	[Obfuscation(Exclude = true)]
	public interface IWindowFrameView {
		int Initialize(IVsWindowFrame frame, bool mutableConnection);
		int Release();

		ViewConnectionType ConnectionType { get; }
		bool IsConnectionPersistent();
		string GetCurrentDatabase();
		void SetCurrentDatabase(string databaseName);
		string GetCurrentConnectionString();
		void CloseConnection();
		IVsWindowFrame GetWindowFrame();

		IStatementExecutor CreateExecutor(Microsoft.VisualStudio.TextManager.Interop.IVsTextView vsView);

		string GetAssemblyFullName(string shortName);

		void AdviseFrameViewEvents(IWindowFrameViewEvents eventsHandler, out uint cookie);
		void UnadviseFrameViewEvents(uint cookie);

	}
}
