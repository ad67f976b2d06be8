#region Узел навигации в эксплорере
/// <summary>
/// Описывает элемент эксплорера
/// </summary>
namespace Devart.DbForge.SqlServer.AddIn {
	/// <summary>
	/// A single explorer node; nested children are reached through NestedHierarchy.
	/// </summary>
	public interface INavigationNode {
		/// <summary>
		/// Возвращает отображаемый текст узла.
		/// </summary>
		/// <returns>Отображаемый текст узла.</returns>
		string DisplayText { get; }
		/// <summary>
		/// Gets node name
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Возвращает True, если узел является папкой.
		/// </summary>
		/// <returns>True, если узел является папкой</returns>
		bool IsFolder { get; }
		/// <summary>
		/// Возвращает узлы, принадлежащие текущему узлу.
		/// </summary>
		/// <returns>Иерархия дочерних для текущего узлов.</returns>
		INavigationHierarchy NestedHierarchy { get; }
		/// <summary>
		/// Indicates that node is expanded
		/// </summary>
		bool Expanded { get; }
		/// <summary>
		/// Expand node
		/// </summary>
		bool Expand();
		/// <summary>
		/// Selects node
		/// </summary>
		void Select();
	}
}
#endregion
