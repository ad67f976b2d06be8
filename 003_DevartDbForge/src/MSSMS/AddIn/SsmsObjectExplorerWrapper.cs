/*
 * Binds the generic explorer navigation to the SQL Server Management Studio object explorer. It
 * finds the explorer's tree view, directly or by reflection depending on the shell version, and
 * locates the server node. From that node's connection it detects whether the server is Compact,
 * 2000 or newer, and that version steers the folder names used when paths are rewritten. It also
 * relays the tree's asynchronous update event to registered handlers. GetRootNode must run first,
 * because it sets the tree view, root node and version that Enabled, Advise and the conversions
 * rely on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.DbForge.Vs;
using System.Data.Common;
using EnvDTE;
using System.Reflection;
using Devart.DbForge.SqlServer.AddIn;
using EnvDTE80;


namespace Devart.DbForge.MSSMS.AddIn
{
	internal class SsmsObjectExplorerWrapper : ObjectExplorerWrapper
	{
		
		private static readonly Guid ObjectExplorerId = new Guid("26E139FB-2DD3-49c1-BE58-3F8DA45DBA3A");
		private const string windowGuidString = "{D114938F-591C-46CF-A785-500A82D97410}";
		TreeView treeView;
		/// <summary>
		/// Set by GetRootNode; the update event is looked up on this node's hierarchy.
		/// </summary>
		SsmsNavigationNode rootNode;
		List<UpdateEventTransmitter> eventHandlers = new List<UpdateEventTransmitter>();

		#region Nested classes

		/// <summary>
		/// Bridges the native EventHandler signature to the navigation events interface.
		/// </summary>
		private class UpdateEventTransmitter
		{
			INavigableObjectExplorerEvents eventHandler;

			public UpdateEventTransmitter(INavigableObjectExplorerEvents eventHandler)
			{
				this.eventHandler = eventHandler;
			}

			public void OnUpdateFinished(object sender, EventArgs args)
			{
				eventHandler.UpdateFinished();
			}
		}

		enum ServerVersion
		{
			SqlServerCe,
			SqlServer2000,
			SqlServer2005
		}
		#endregion

		/// <summary>
		/// Holds the enum's first member, SqlServerCe, until CheckConnection assigns it.
		/// </summary>
		ServerVersion sqlServerVersion;

		#region INavigableObjectExplorer implementation

		public override bool Enabled
		{
			get
			{
				// treeView is assigned only when RootHierarchy is read.
				return treeView.Enabled;
			}
			set
			{
				treeView.Enabled = value;
			}
		}

		public override string Name
		{
			get
			{
				Window2 objectExplorerWindow = ExplorerWindow;
				if (objectExplorerWindow != null) return objectExplorerWindow.Caption;
				return String.Empty;
			}
		}

		private Window2 ExplorerWindow
		{
			get
			{
				// Windows whose ObjectKind cannot be read are skipped, and null is returned when
				// no window matches.
				foreach (Window2 window in Dte.Windows)
				{
					try
					{
						if (String.Compare(window.ObjectKind, windowGuidString, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							return window;
						}
					}
					catch
					{
						continue;
					}
				}
				return null;
			}
		}

		public override INavigationNode GetRootNode(IExplorerNavigationPath path)
		{
			rootNode = (SsmsNavigationNode)base.GetRootNode(path);
			if (rootNode != null)
			{
				CheckConnection(rootNode);
			}
			return rootNode;
		}

		public override bool NeedExpandSearchToFolder(IExplorerNavigationPath node, INavigationNode additionalChild)
		{
			// Keeps the search out of the functions folder under user programmability and out of
			// the standalone functions subfolder of user functions; every other case defers to the
			// folder check.
			if ((node.PathValue).ToString() == "UserProgrammability" && (node.NextPath.PathValue).ToString() == "UsrDbFunctions")
			{
				return false;
			}
			else if ((node.PathValue).ToString() == "UsrDbFunctions" && additionalChild.Name == "CommonObjectsFnsStandalone")
			{
				return false;
			}
			return base.NeedExpandSearchToFolder(node, additionalChild);
		}

		public override void ActivateWindow()
		{
			Window2 activeWindow = ExplorerWindow;
			if (activeWindow != null) activeWindow.Activate();
		}

		public override void Advise(INavigableObjectExplorerEvents eventsHandler, out uint cookie)
		{
			// The cookie is the list index; unadvised entries stay in the list as null, so later
			// cookies keep matching.
			cookie = (uint)eventHandlers.Count;
			UpdateEventTransmitter handler = new UpdateEventTransmitter(eventsHandler);
			eventHandlers.Add(handler);
			SubscribeToUpdateEvent(new EventHandler(handler.OnUpdateFinished));
		}

		public override void Unadvise(uint cookie)
		{
			// A fresh delegate over the same transmitter and method compares equal to the one
			// added in Advise, so RemoveEventHandler detaches that one.
			UpdateEventTransmitter handler = eventHandlers[(int)cookie];
			eventHandlers[(int)cookie] = null;
			SubscribeToUpdateEvent(new EventHandler(handler.OnUpdateFinished), false);
		}

		#endregion

		protected override INavigationHierarchy RootHierarchy
		{
			get
			{
				// Picks how to reach the tree from the shell version string. "11..." or a leading
				// four-digit year of 2009 or later uses the non-public Tree property, so
				// "2009.100" qualifies. "10.0" fails to parse and, like any shorter string, uses
				// the explorer UserControl's first child control.
				bool isr2012 = false;
				if (Dte.Version.StartsWith("11"))
				{
					isr2012 = true;
				}
				else if(Dte.Version.Length >= 4)
				{
					string digit = Dte.Version.Substring(0, 4);
					int year;
					if (Int32.TryParse(digit, out year))
					{
						isr2012 = (year >= 2009);
					}
				}
				if (!isr2012)
				{
					UserControl explorerControl = (UserControl)ObjectExplorer;
					treeView = (TreeView)explorerControl.Controls[0];
				}
				else
				{
					object explorerControl = ObjectExplorer;
					treeView = (TreeView)explorerControl.GetType().InvokeMember("Tree",
						BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.Instance,
						null, explorerControl, null);
				}
				// Each read rebuilds the hierarchy and reassigns treeView.
				return new SsmsNavigationHierarchy(treeView);
			}
		}

		protected override object GetNativeObjectExplorer()
		{
			return ServicesSupplier.GetService(ObjectExplorerId);
		}

		public override bool ConvertTypeNodeToObjectExplorerStructure(IExplorerNavigationPath parent, IExplorerNavigationPath typeNode)
		{
			// For Compact, the database name level is skipped so the base works from the type node
			// that follows it.
			if (this.sqlServerVersion == ServerVersion.SqlServerCe && (typeNode.PathValue).ToString() == "Database" && typeNode.NextPath.NextPath != null)
			{
				//ignore databases subfolder for SQL Server Compact
				typeNode = typeNode.NextPath.NextPath;
			}
			return base.ConvertTypeNodeToObjectExplorerStructure(parent, typeNode);
		}

		/// <summary>
		/// Maps a path type to one or more folder chains, several depending on SystemObjectMode and
		/// the detected version. "Schema" gives only "DatabaseSecurity" on SQL Server 2000 and
		/// "DatabaseSecurity"/"Schemas" otherwise. "Table" gives "Tables" on Compact and
		/// "UserTables" otherwise. Unlisted types fall back to the base single-element list, which
		/// leaves the path unchanged.
		/// </summary>
		protected override List<string[]> ConvertTypeToHierarchyFolder(string typeString)
		{
			List<string[]> result = new List<string[]>();
			switch (typeString)
			{
				case "Database":
					result.Add(new string[] { "Databases" });
					break;
				case "Schema":
					if (sqlServerVersion == ServerVersion.SqlServer2000)
					{
						result.Add(new string[] { "DatabaseSecurity" });
					}
					else
					{
						result.Add(new string[] { "DatabaseSecurity", "Schemas" });
					}
					break;
					//Programmability
				case "Procedure":
					result.Add(new string[] { SystemObjectMode ? "SystemProgrammability" : "UserProgrammability", "StoredProcedures" });
					break;
				case "Function":
					result.Add(SystemObjectMode ?
							new string[] { "SystemProgrammability", "SystemDbFunctions" } :
							new string[] { "UserProgrammability", "UsrDbFunctions" });
					break;
				case "Assembly":
					result.Add(new string[] { SystemObjectMode ? "SystemProgrammability" : "UserProgrammability", "Assemblies" });
					break;
				case "UserTableType":
				case "TableType":
				case "ClrType":
				case "UserDataType":
					result.Add(new string[] { SystemObjectMode ? "SystemProgrammability" : "UserProgrammability", "Types" });
					break;
				case "Rule":
					result.Add(new string[] { SystemObjectMode ? "SystemProgrammability" : "UserProgrammability", "Rules" });
					break;
				case "Default":
					result.Add(new string[] { SystemObjectMode ? "SystemProgrammability" : "UserProgrammability", "Defaults" });
					break;
				case "XmlSchemaCollection":
					result.Add(new string[] { SystemObjectMode ? "SystemProgrammability" : "UserProgrammability", "Types", "XMLSchemaCollections" });
					break;
				 //Security
				case "User":
					result.Add(new string[] { "DatabaseSecurity", "Users" });
					break;
				case "DatabaseRole":
					result.Add(new string[] { "DatabaseSecurity", "Roles" });
					break;
				case "AsymmetricKey":
					result.Add(new string[] { "DatabaseSecurity", "Assymetric Keys" });
					break;
				case "SymmetricKey":
					result.Add(new string[] { "DatabaseSecurity", "Symetric Keys" });
					break;
				case "Certificate":
					result.Add(new string[] { "DatabaseSecurity", "Certificates" });
					break;
				 //Tables
				case "Table":
					result.Add(new string[] { this.sqlServerVersion == ServerVersion.SqlServerCe ? "Tables" : "UserTables" });
					break;
				case "Primary":
				case "ForeignKey":
					result.Add(new string[] { "Keys" });
					break;
				case "Constraint":
					result.Add(new string[] { "Constraints" });
					break;
				case "DdlTrigger":
					result.Add(new string[] { "Triggers" });
					result.Add(new string[] { "UserProgrammability", "DatabaseTriggers" });
					break;
				case "Trigger":
					result.Add(new string[] { "Triggers" });
					break;
				case "Index":
				case "SpatialIndex":
				case "XmlIndex":
					result.Add(new string[] { "Indexes" });
					break;
				case "Statistics":
					result.Add(new string[] { "Statistics" });
					break;
				 //Views
				case "View":
					result.Add(new string[] { "Views" });
					break;
					//Other
				case "Column":
					result.Add(new string[] { "Columns" });
					break;
				case "Parameter":
					result.Add(new string[] { "Parameters" });
					break;
				case "Synonym":
					result.Add(new string[] { "Synonyms" });
					break;
				case "Server":
					result.Add(new string[] { "ServerObjects", "LinkedServers" });
					break;
				default:
					break;
			}
			if (result.Count > 0)
				return result;

			return base.ConvertTypeToHierarchyFolder(typeString);
		}

		protected override IExplorerNavigationPath BuildSchemaObjectPath(IExplorerNavigationPath typeNode)
		{
			//add schema exclude user data type
			if (NeedAddSchemaName(typeNode.NextPath.NextPath))
			{
				return new ExplorerNavigationPath()
				{
					PathValue = string.Format("{0}.{1}", typeNode.NextPath.PathValue, typeNode.NextPath.NextPath.NextPath.PathValue)
				};
			}
			else
			{
				return typeNode.NextPath.NextPath.NextPath;
			}
		}

		private bool NeedAddSchemaName(IExplorerNavigationPath path)
		{
			return (path.PathValue).ToString() != "UserDataType" && 
				sqlServerVersion != ServerVersion.SqlServerCe;
		}

		private void CheckConnection(SsmsNavigationNode node)
		{
			// Reset on every call. Any missing link in the reflection chain (no connection, no
			// ServerConnection property or value) leaves SqlServer2005. A SqlCeConnectionInfo
			// connection gives Compact, and a major version of 8 gives SQL Server 2000.
			sqlServerVersion = ServerVersion.SqlServer2005;
			object containedItem = node.ContainedItem;
			object context = containedItem.GetType().InvokeMember("Context",
				System.Reflection.BindingFlags.GetProperty, null, containedItem, null);
			object conInfo = context.GetType().InvokeMember("Connection", 
	System.Reflection.BindingFlags.GetProperty, null, context, null);
			if (conInfo == null)
			{
				return;
			}
			if (conInfo.GetType().Name == "SqlCeConnectionInfo")
			{
				sqlServerVersion = ServerVersion.SqlServerCe;
				return;
			}
			PropertyInfo prop = conInfo.GetType().GetProperty("ServerConnection");
			if (prop == null) return;

			object serverConnection = prop.GetValue(conInfo, null);
			if (serverConnection == null) return;
			object serverVersion = serverConnection.GetType().InvokeMember("ServerVersion",
			System.Reflection.BindingFlags.GetProperty, null, serverConnection, null);
			int majorVerisonNumber = (int)serverVersion.GetType().InvokeMember("Major",
		System.Reflection.BindingFlags.GetProperty, null, serverVersion, null);
			if (majorVerisonNumber == 8)
				sqlServerVersion = ServerVersion.SqlServer2000;
		}

		private void SubscribeToUpdateEvent(EventHandler handler, bool subscribe = true)
		{
			// Needs rootNode set by GetRootNode; the handler is attached to or removed from that
			// node's native hierarchy object.
			object hierarchy = rootNode.NativeNode.GetType().InvokeMember("Hierarchy",
				BindingFlags.GetProperty, null,
				rootNode.NativeNode, null);
			System.Reflection.EventInfo evInfo = hierarchy.GetType().GetEvent("EndAsynchronousUpdate");
			if (subscribe)
				evInfo.AddEventHandler(hierarchy, handler);
			else
				evInfo.RemoveEventHandler(hierarchy, handler);
		}
	}
}
