using System;
#region Навигация объекта в эксплорере
/// <summary>
/// Описывает навигацию объекта в эксплорере
/// </summary>
namespace Devart.DbForge.SqlServer.AddIn{
	/// <summary>
	/// Explorer that can be navigated along an IExplorerNavigationPath.
	/// </summary>
	public interface INavigableObjectExplorer{
		/// <summary>
		/// Inicates that explorer shows system objects
		/// </summary>
		bool SystemObjectMode { get; set; }
		/// <summary>
		/// Enable/Disable showing explorer
		/// </summary>
		bool Enabled { get; set; }
        /// <summary>
        /// Explorer name
        /// </summary>
        string Name { get; }
		/// <summary>
		/// Returns old root node according to path 
		/// </summary>
		INavigationNode GetRootNode(Devart.DbForge.SqlServer.AddIn.IExplorerNavigationPath path);
		/// <summary>
		/// Indicate that search is going in a folder, not in a node for which this method is called
		/// </summary>
		bool NeedExpandSearchToFolder(Devart.DbForge.SqlServer.AddIn.IExplorerNavigationPath path, INavigationNode additionalChild);
		/// <summary>
		/// Convert parent node using path node of type StorageTypesDisplayName to match object explorer or other structure
		/// </summary>
		bool ConvertTypeNodeToObjectExplorerStructure(IExplorerNavigationPath parent, IExplorerNavigationPath typeNode);
        /// <summary>
		/// Makes explorer window active
		/// </summary>
		void ActivateWindow();
		/// <summary>
		/// Time of waiting for node expand
		/// </summary>
		int NodeExpandTimeout { get; }

		/// <summary>
		/// Adviser for expoler events
		/// </summary>
		void Advise(INavigableObjectExplorerEvents eventsHandler, out uint cookie);
		/// <summary>
		/// Unadviser for explorer events
		/// </summary>
		void Unadvise(uint cookie);
	}
}
/// <summary>
/// Describes Object Explorer events 
/// </summary>
namespace Devart.DbForge.SqlServer.AddIn{
    /// <summary>
    /// Callback for the explorer's events.
    /// </summary>
    public interface INavigableObjectExplorerEvents{
		/// <summary>
		/// Indicates the end of object explorer update
		/// </summary>
		void UpdateFinished();
	}
}
#endregion
