using System.Runtime.InteropServices;
#region INavigationHierarchy: иерархия узлов навигации эксплорера
/// <summary>
///  Описывает иерархию узлов навигации эксплорера.
/// </summary>
namespace Devart.DbForge.SqlServer.AddIn{
    [ComVisible(true)]
	public interface INavigationHierarchy{
		// свойства
		int NodesCount { get; }

		/// <summary>
		/// Valid indexes run from 0 to NodesCount - 1.
		/// </summary>
		INavigationNode GetNode(int index);
	}
}
#endregion
