/*
 * Declares registering a keyboard shortcut for a named command in a group.
 */
namespace Devart.DbForge.SqlServer.AddIn.Interfaces {

	public interface IShortcutRegistrator {
		void Register(string commandName, string commandGroup, string shortcutValue);
	}
}
