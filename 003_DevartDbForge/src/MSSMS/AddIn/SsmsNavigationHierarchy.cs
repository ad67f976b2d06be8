/*
 * Presents a WinForms tree as a navigation hierarchy, listing either the tree view's top-level
 * nodes or one node's children (the tree view wins when set). Every GetNode call wraps the node in
 * a new SsmsNavigationNode.
 */
using System.Windows.Forms;
using Devart.DbForge.SqlServer.AddIn;

namespace Devart.DbForge.MSSMS.AddIn
{
	internal class SsmsNavigationHierarchy : INavigationHierarchy
	{
		public SsmsNavigationHierarchy(TreeView treeView)
		{
			this.treeView = treeView;
		}

		public SsmsNavigationHierarchy(TreeNode treeNode)
		{
			this.treeNode = treeNode;
		}

		#region INavigationHierarchy members

		public int NodesCount
		{
			get
			{
				if (treeView == null) return treeNode.Nodes.Count;
				return treeView.Nodes.Count;
			}
		}
		public INavigationNode GetNode(int index)
		{
			return new SsmsNavigationNode(treeView != null ? treeView.Nodes[index] : treeNode.Nodes[index]);
		}
		#endregion

		TreeView treeView;
		TreeNode treeNode;		
	}
}
