/*
 * Exposes an SSMS object explorer tree node through the navigation interface by reading non-public
 * members of the node and its contained item via reflection. Name and IsFolder both start from
 * ContainedItem, which is read again from the private field on every access. Expansion and
 * selection act on the live tree.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;
using Devart.DbForge.SqlServer.AddIn;

namespace Devart.DbForge.MSSMS.AddIn
{
	internal class SsmsNavigationNode : INavigationNode
	{
		private TreeNode node;
		
		private SsmsNavigationHierarchy nestedHierarchy;

		public SsmsNavigationNode(TreeNode node)
		{
			this.node = node;
		}

		public TreeNode NativeNode
		{
			get
			{
				return node;
			}
		}

		#region INavigationNode members

		public object ContainedItem
		{
			get
			{
				return node.GetType().InvokeMember("containedItem", 
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance,
				null, node, null);
    		}
		}

		public string DisplayText
		{
			get
			{
				return node.Text;
  			}
		}

		public bool Expanded
		{
			get
			{
				// Returns the node's ChildrenEnumerated property.
				return (bool)node.GetType().InvokeMember("ChildrenEnumerated", 
				System.Reflection.BindingFlags.GetProperty, null, node, null);
			}
		}

		public string Name
		{
			get
			{
				string result = String.Empty;
				// Folders are named by the "UniqueName" entry of their context's non-public
				// Properties collection.
				if (IsFolder)
				{
					object context = ContainedItem.GetType().InvokeMember("Context",
					System.Reflection.BindingFlags.GetProperty, null, ContainedItem, null);

					System.Collections.IEnumerable values = (System.Collections.IEnumerable)context.GetType().InvokeMember("Properties",
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Instance,
						null, context, null);

					result = (string)values.GetType().InvokeMember("Get",
						System.Reflection.BindingFlags.InvokeMethod, null, values, new object[] { "UniqueName" });
				}
				else
				{
					// A top-level node is named by the server in its connection string, trying
					// "Data Source" and then "server". Any reflection or parsing failure is
					// swallowed, and the NodeName property is used instead, as for every other
					// node.
					if (node.Parent == null)
					{
						try
						{
							object context = ContainedItem.GetType().InvokeMember("Context",
								System.Reflection.BindingFlags.GetProperty, null, ContainedItem, null);
							object connection = context.GetType().InvokeMember("Connection",
								System.Reflection.BindingFlags.GetProperty, null, context, null);

							DbConnectionStringBuilder conStringBuilder = new DbConnectionStringBuilder();
							conStringBuilder.ConnectionString = (string)connection.GetType().InvokeMember("ConnectionString",
								System.Reflection.BindingFlags.GetProperty, null, connection, null);

							if (conStringBuilder.ContainsKey("Data Source"))
							{
								return (string)conStringBuilder["Data Source"];
							}
							else if (conStringBuilder.ContainsKey("server"))
							{
								return (string)conStringBuilder["server"];
							}
						}
						catch
						{

						}
					}
					result = (string)node.GetType().InvokeMember("NodeName",
						System.Reflection.BindingFlags.GetProperty, null, node, null);
				}
				return result;
			}
		}

		public bool IsFolder
		{
			get
			{
				//SqlNode has IsFolder = true, but for LinkedServer StaticNavigableItem is neccessary
				Type type = ContainedItem.GetType();
				var prop = type.GetProperty("IsFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (prop != null)
					return (bool)prop.GetValue(ContainedItem, null);
				else
					return type.Name == "StaticNavigableItem";
			}
		}

		public INavigationHierarchy NestedHierarchy
		{
			get
			{
				// Created once per wrapper and reused afterwards.
				if (nestedHierarchy == null)
				{
					nestedHierarchy = new SsmsNavigationHierarchy(node);
				}
				return nestedHierarchy;
			}
		}

		public bool Expand()
		{
			Type nodeType = node.GetType();
			// Returns false without touching a node that is not expandable; otherwise it calls
			// EnumerateChildren and returns true.
			bool expandable = (bool)nodeType.InvokeMember("Expandable",
				System.Reflection.BindingFlags.GetProperty, null, node, null);
			if (expandable)
			{
				nodeType.InvokeMember("EnumerateChildren", System.Reflection.BindingFlags.InvokeMethod,
					null, node, null);
				return true;
			}
			return false;
		}

		public void Select()
		{
			// EnsureVisible expands the parent nodes and scrolls so the selected node is shown.
			node.TreeView.SelectedNode = this.node;
			this.node.EnsureVisible();
		}
		#endregion
	}
}
