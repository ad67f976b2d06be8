/*
 * Walks a navigation path into an object explorer tree. GetRootNode picks the server node that
 * matches the path's connection string. ConvertTypeNodeToObjectExplorerStructure then rewrites the
 * path in place, replacing type nodes with the folder chains the tree shows through the
 * overridable ConvertTypeToHierarchyFolder and BuildSchemaObjectPath. The native explorer object
 * is fetched lazily and cached, and subclasses supply tree access and event wiring.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Devart.DbForge.Vs;
using Devart.DbForge.SqlServer.AddIn;
using EnvDTE80;
using Devart.DbForge.SqlServer.AddIn.Interfaces;

namespace Devart.DbForge.MSSMS.AddIn
{
	internal abstract class ObjectExplorerWrapper : INavigableObjectExplorer
	{
		private object objectExplorer;

		protected object ObjectExplorer
		{
			get
			{
				// Fetched on first access; a null result is fetched again on the next access.
				if (objectExplorer == null)
				{
					objectExplorer = GetNativeObjectExplorer();
				}
				return objectExplorer;
			}
		}

		protected DTE2 Dte
		{
			get
			{
				return ServicesSupplier.Dte;
			}
		}

		#region INavigableObjectExplorer members

		public bool SystemObjectMode{ get; set; }

		public virtual int NodeExpandTimeout
		{
			get
			{
				return -1;
			}
		}

		public virtual INavigationNode GetRootNode(IExplorerNavigationPath path)
		{
			//find root node
			string connectionServer = GetRootNodeName((string)path.PathValue);
			INavigationHierarchy rootHierarchy = RootHierarchy;
			int count = rootHierarchy.NodesCount;

			// An exact case-insensitive name match returns at once. Otherwise the last node whose
			// name starts with the server name is kept, so for server "HOST" a node "HOST\INST"
			// qualifies. Null is returned if no node matches.
			INavigationNode accurateNode = null;
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					INavigationNode childNode = rootHierarchy.GetNode(i);
					if (String.Equals(connectionServer, childNode.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						return childNode;
					}
					else if (childNode.Name.StartsWith(connectionServer, StringComparison.InvariantCultureIgnoreCase))
					{
						accurateNode = childNode;
					}
				}
			}
			return accurateNode;
		}

		public virtual bool NeedExpandSearchToFolder(IExplorerNavigationPath path, INavigationNode additionalChild)
		{
			return additionalChild.IsFolder;
		}

		public virtual bool ConvertTypeNodeToObjectExplorerStructure(IExplorerNavigationPath parent, IExplorerNavigationPath typeNode)
		{
			// Paths alternate type and value nodes: here typeNode is "Schema", then the schema
			// name, the object type and the object name. The object type is lifted to sit directly
			// under parent, and the node from BuildSchemaObjectPath hangs below it, taking over
			// the original object node's children; folder lookup then uses that object type.
			if ((typeNode.PathValue).ToString() == "Schema" && typeNode.NextPath.NextPath != null)
			{
				ExplorerNavigationPath fullSchemaNode = new ExplorerNavigationPath();
				fullSchemaNode.PathValue = typeNode.NextPath.NextPath.PathValue;
				fullSchemaNode.PathType = "PathObjectType";
				parent.NextPath = fullSchemaNode;

				var newPath = BuildSchemaObjectPath(typeNode);

				//merge tree parts
				AddNextPathes(newPath, typeNode.NextPath.NextPath.NextPath);
				fullSchemaNode.NextPath = newPath;
				typeNode = fullSchemaNode;
			}
			else if ((typeNode.PathValue).ToString() == "Server" && typeNode.NextPath.NextPath != null)
			{
				// Inserts a "Catalogs" type node after the server value, and it takes over the old
				// type node's children. When four more levels follow, the type node six steps
				// below typeNode is replaced by "LinkedServerTables" if it was "Table", otherwise
				// by "LinkedServerViews", keeping its children.
				var catalogs = ModifyNextObjectType(typeNode, "Catalogs");
				if (catalogs.NextPath.NextPath != null && catalogs.NextPath.NextPath.NextPath != null && catalogs.NextPath.NextPath.NextPath.NextPath != null)
				{
					string nextType = catalogs.NextPath.NextPath.NextPath.NextPath.PathValue.ToString();
					ExplorerNavigationPath modifiedPath = new ExplorerNavigationPath();
					modifiedPath.PathValue = nextType == "Table" ? "LinkedServerTables" : "LinkedServerViews";
					modifiedPath.PathType = "PathObjectType";
					AddNextPathes(modifiedPath, typeNode.NextPath.NextPath.NextPath.NextPath.NextPath.NextPath);
					typeNode.NextPath.NextPath.NextPath.NextPath.NextPath.NextPath = modifiedPath;
				}
			}
			else if ((typeNode.PathValue).ToString() == "StoredProcedures" && typeNode.NextPath.NextPath != null)
			{
				ModifyNextObjectType(typeNode, "StoredProcedureParameters");
			}

			List<string[]> typeToHierarchyfolder = ConvertTypeToHierarchyFolder((typeNode.PathValue).ToString());
			// With no folder mapping, the type node is cut out of the path and true is returned.
			if (typeToHierarchyfolder == null)
			{
				parent.NextPath = typeNode.NextPath;
				return true;
			}

			for (int i = 0; i < typeToHierarchyfolder.Count; i++)
			{
				string[] pathes = typeToHierarchyfolder[i];
				// A one-element chain equal to the type itself needs no change; the base mapping
				// yields exactly this, so unmapped types leave the path as it is.
				if (pathes.Length == 1 && pathes[0] == (typeNode.PathValue).ToString())
				{
					continue;
				}

				// Only a chain's first node keeps a null PathType; deeper nodes are marked
				// "PathObjectType". Every chain ends on the type node's original next path, so all
				// branches share that tail.
				ExplorerNavigationPath convertedPath = new ExplorerNavigationPath()
				{
					PathValue = pathes[0]
				};

				IExplorerNavigationPath tempPath = convertedPath;
				int j;

				for (j = 1; j < pathes.Length; j++)
				{
					tempPath.NextPath = new ExplorerNavigationPath()
					{
						PathValue = pathes[j]
					};
					tempPath = tempPath.NextPath;
					tempPath.PathType = "PathObjectType";
				}
				tempPath.NextPath = typeNode.NextPath;

				// The first chain replaces parent's first child and later chains become extra
				// branches, e.g. "DdlTrigger" yields both "Triggers" and
				// "UserProgrammability"/"DatabaseTriggers".
				if (i == 0)
				{
					parent.NextPath = convertedPath;
				}
				else
				{
					parent.AddNextPath(convertedPath);
				}
			}
			return false;
		}

		private void AddNextPathes(IExplorerNavigationPath targetPath, IExplorerNavigationPath sourcePath)
		{
			int childCount = sourcePath.GetPathesCount();
			for (int i = 0; i < childCount; i++)
			{
				targetPath.AddNextPath(sourcePath.GetNextPath(i));
			}
		}

		protected virtual string GetRootNodeName(string connectionString)
		{
			DbConnectionStringBuilder connectionParam = new DbConnectionStringBuilder();
			connectionParam.ConnectionString = connectionString;
			// Keeps the part before the first dot, so "Data Source=HOST.SUB\INST" gives "HOST".
			string serverName = (string)connectionParam["Data Source"];
			string[] names = serverName.Split(new char[]{'.'});
			if (names.Length > 0)
			{
				serverName = names[0];
			}
			return serverName;
		}

		private IExplorerNavigationPath ModifyNextObjectType(IExplorerNavigationPath currentObject, string nextObjectType)
		{
			ExplorerNavigationPath modifiedPath = new ExplorerNavigationPath();
			modifiedPath.PathValue = nextObjectType;
			modifiedPath.PathType = "PathObjectType";

			AddNextPathes(modifiedPath, currentObject.NextPath.NextPath);
			currentObject.NextPath.NextPath = modifiedPath;

			return modifiedPath;
		}

		protected virtual List<string[]> ConvertTypeToHierarchyFolder(string typeString)
		{
			return new List<string[]> { new string[] { typeString } };
		}

		#endregion

		protected abstract INavigationHierarchy RootHierarchy { get; }

		public abstract bool Enabled { get; set; }

		public abstract string Name { get; }

		public abstract void ActivateWindow();

		public abstract void Advise(INavigableObjectExplorerEvents eventsHandler, out uint cookie);

		public abstract void Unadvise(uint cookie);

		protected abstract object GetNativeObjectExplorer();

		protected abstract IExplorerNavigationPath BuildSchemaObjectPath(IExplorerNavigationPath typeNode);
	}
}
