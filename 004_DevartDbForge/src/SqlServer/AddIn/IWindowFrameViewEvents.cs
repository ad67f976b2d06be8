/*
 * Declares COM-visible callbacks that receive the old and new values when a view's database or
 * connection changes.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Devart.DbForge.SqlServer.AddIn {

	[Guid("93BF9A88-289F-47DC-9886-37B902D16A64")]
	[ComVisible(true)]
	[Obfuscation(Exclude = true)]
	public interface IWindowFrameViewEvents {
		void OnDatabaseChanged(string oldDatabase, string newDatabase);
		void OnConnectionChanged(string oldConnection, string newConnection);
	}
}
