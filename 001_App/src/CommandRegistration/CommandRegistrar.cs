/*
 * Registers the app's commands, toolbar and menu placements with the shell's command services, and
 * attaches handlers for the two commands it defines itself. RegisterCommandBars first declares the
 * "NewSql" and "UnsupportedFeature" commands, then places these and other named commands on
 * toolbars and menus by bar name and ordering number. Two placements depend on whether an optional
 * module or service is present at startup. RegisterCommandHandlers binds handlers to the same name
 * and category pairs, so both methods must use matching strings.
 */
using System;
using System.IO;
using Devart.Shell;
using Devart.DbForge;
namespace CommandRegistration
{
	internal class CommandRegistrar
	{
		/// <summary>
		/// The class has only static members, so the private constructor keeps it from being
		/// instantiated.
		/// </summary>
		private CommandRegistrar()
		{
		}

		public static void RegisterCommandBars()
		{
			ICommandService commands = ServiceManager.Commands;
			ICommandBarService commandBars = ServiceManager.CommandBars;
			commands.AddCommand("NewSql", "Standard", "File", StudioSR.NewSqlEditorCmdText2, StudioSR.NewSqlEditorCmdToolTip, 1000, CommandBehaviour.Standard);
			// This command has no menu category, text or tooltip, and its position is -1; it only
			// serves as a routing target for the handler bound below.
			commands.AddCommand("UnsupportedFeature", "Standard", null, null, null, -1, CommandBehaviour.Standard);
			commandBars.AddCommandBar(CommandBarType.Toolbar, "ToolbarStandard", StudioSR.Standard, null, 10, true, null, null, Guid.Empty);
			commandBars.AddBarControl(CommandBarControlType.Command, "Feedback", "Standard", "CRHelpMenu", 3020);
			commandBars.AddBarControl(CommandBarControlType.Command, "SuggestFeature", "Standard", "CRHelpMenu", 3025);
			commandBars.AddBarControl(CommandBarControlType.Command, "CheckUpdates", "Standard", "CRHelpMenu", 3030);
			// The "Show Explorer" item appears in the View menu only when the Object Explorer
			// module has been registered.
			if (ServiceManager.Modules.IsModuleRegistered(CommonModules.ObjectExplorerGuid))
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "ShowExplorer", "ObjectExplorer", "CRViewMenu", 1010);
			}
			// The container is cast to the builder interface to ask whether ISummaryWindowService
			// is registered; without it the Summary item is left out.
			if (((IIocContainerBuilder)ServiceManager.Container).IsRegistered<ISummaryWindowService>())
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "ShowSummary", "DbForge", "CRViewMenu", 1040);
			}
			commandBars.AddBarControl(CommandBarControlType.Command, "NewConnectionNew", "DbForge", "CRDatabaseMenu", 510);
			commandBars.AddBarControl(CommandBarControlType.Command, "ConnectionManager", "DbForge", "CRDatabaseMenu", 520);
			// The same two connection commands also go on the "Connection" bar, with their own
			// ordering numbers there.
			commandBars.AddBarControl(CommandBarControlType.Command, "NewConnectionNew", "DbForge", "Connection", 410);
			commandBars.AddBarControl(CommandBarControlType.Command, "ConnectionManager", "DbForge", "Connection", 520);
			commandBars.AddCommandBar(CommandBarType.Menu, "CRDatabaseMenu", StudioSR.DatabaseBar_DisplayName, "CRMainMenu", 540, true, null, null, Guid.Empty);
			// BeginGroup starts a new visual group on the Standard toolbar at this item.
			commandBars.AddBarControl(CommandBarControlType.Command, "NewSql", "Standard", "ToolbarStandard", 510, CommandBarItemFlags.BeginGroup);
			// "Open" is a menu control whose drop-down comes from the "PopupRecentFiles" list.
			commandBars.AddBarControl(CommandBarControlType.Menu, "Open", "Standard", "ToolbarStandard", 1010, "PopupRecentFiles");
			commandBars.AddBarControl(CommandBarControlType.Command, "Save", "Standard", "ToolbarStandard", 1020);
			commandBars.AddBarControl(CommandBarControlType.Command, "SaveAll", "Standard", "ToolbarStandard", 1030);
			commandBars.AddBarControl(CommandBarControlType.Command, "Cut", "Standard", "ToolbarStandard", 1510);
			commandBars.AddBarControl(CommandBarControlType.Command, "Copy", "Standard", "ToolbarStandard", 1520);
			commandBars.AddBarControl(CommandBarControlType.Command, "Paste", "Standard", "ToolbarStandard", 1530);
			// Undo and Redo use the UndoList control type, each linked to its own popup history
			// list.
			commandBars.AddBarControl(CommandBarControlType.UndoList, "Undo", "Standard", "ToolbarStandard", 2010, "PopupUndoList");
			commandBars.AddBarControl(CommandBarControlType.UndoList, "Redo", "Standard", "ToolbarStandard", 2020, "PopupRedoList");
			commandBars.AddBarControl(CommandBarControlType.Command, "NewSql", "Standard", "CRFileNew", 1010);
			commandBars.AddBarControl(CommandBarControlType.Command, "ShowStartPage", "Standard", "CRViewOtherWindowsMenu", 510);
		}

		public static void RegisterCommandHandlers(ICommandTarget target)
		{
			// Handlers are matched by command name and category, so these strings must equal the
			// ones given to AddCommand.
			target.RegisterCommandHandlers("NewSql", "Standard", new CommandHandler(OnNewSql), null);
			target.RegisterCommandHandlers("UnsupportedFeature", "Standard", new CommandHandler(OnUnsupportedFeature), null);
		}

		private static void OnNewSql(ICommand command, ref CommandStatus status, object parameter)
		{
			// The moniker is generated from an empty base name with the "Code" kind, and the
			// document is then shown in a new editor window.
			IDocument document = ServiceManager.Documents.CreateDocument(DocumentUtils.GenerateSqlMoniker(string.Empty, "Code"), "Code", Guid.Empty, true, null, null, null);
			ServiceManager.Windows.CreateDocumentWindow(document);
		}

		private static void OnUnsupportedFeature(ICommand command, ref CommandStatus status, object parameter)
		{
			// Every invocation just shows the feature-not-supported message.
			DbForgeUtils.ShowNotSupportedMessage(ErrorsRes.FeatureNotSupported);
		}
	}
}
