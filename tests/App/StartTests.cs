/*
 * Checks what happens at program start and what Program.Open sets up in a TestShell: the start
 * sequence ends in a type initialisation failure with nothing opened, and Open registers commands,
 * builds the main menu and shows the start page. The View menu's entries depend on which modules
 * the shell is given and which services are registered before Open is called. Texts flattens a
 * menu collection to item names, so each menu is compared as an ordered array.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.Shell;
using Xunit;

namespace Tests.App {
   public class StartTests {
      [Fact]
      public void TheStartEndsInTheTrialCheck() {
         // InApp.StartEnd holds how the start ended, which must be the LicenseGuard type failing
         // to initialise.
         var end = Assert.IsType<TypeInitializationException>(InApp.StartEnd);
         Assert.Equal("TrialLicensing.LicenseGuard", end.TypeName);
         Assert.False(InApp.OpenedAtStart);
      }

      /// <summary>
      /// This empty implementation is registered only so that a summary window service can be
      /// resolved.
      /// </summary>
      class SummaryWindows : ISummaryWindowService { }

      /// <summary>
      /// Separators become "-" so their positions show up in the compared arrays.
      /// </summary>
      static string[] Texts(ToolStripItemCollection items) => items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Name).ToArray();

      [Fact]
      public void OpenRegistersTheCommandsAndShowsTheStartPage() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var page = global::App.Program.Open(test.Shell);

            Assert.Equal("&New SQL", ServiceManager.Commands.FindCommand("Standard", "NewSql").Text);
            Assert.NotNull(ServiceManager.Commands.FindCommand("Standard", "UnsupportedFeature"));
            var menu = test.Shell.MainMenu.Items;
            Assert.Equal(new[] { "CRFileMenu", "CRViewMenu", "CRDatabaseMenu", "CRHelpMenu" }, Texts(menu));
            Assert.Equal(new[] { "NewConnectionNew", "ConnectionManager" }, Texts(((ToolStripMenuItem)menu["CRDatabaseMenu"]).DropDownItems));
            Assert.Equal(new[] { "Feedback", "SuggestFeature", "CheckUpdates" }, Texts(((ToolStripMenuItem)menu["CRHelpMenu"]).DropDownItems));
            Assert.Equal(new[] { "CRViewOtherWindowsMenu" }, Texts(((ToolStripMenuItem)menu["CRViewMenu"]).DropDownItems));
            var fileNew = (ToolStripMenuItem)((ToolStripMenuItem)menu["CRFileMenu"]).DropDownItems["CRFileNew"];
            Assert.Equal("&New SQL", fileNew.DropDownItems["NewSql"].Text);

            // The start page is the first control of the selected document tab.
            Assert.Same(test.Shell.Documents.SelectedTab.Controls[0], page);
            // The frames appear in a fixed order: workspace, projects loader, recent files, then
            // topics.
            Assert.Equal(new[] { "WorkspaceControl", "DataGeneratorFileLoader", "RecentFilesListBox", "TopicListBox" },
               page.Frames.Select(f => f.GetContent().GetType().Name).ToArray());
            Assert.Equal(2, page.Menu.Controls.Cast<Control>().Last().Controls.Count);
         }
      }

      [Fact]
      public void ViewEntriesFollowTheRegisteredModuleAndService() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell("<module id='" + CommonModules.ObjectExplorerGuid + "'/>")) {
            ((IIocContainerBuilder)ServiceManager.Container).RegisterSingletone(typeof(SummaryWindows), typeof(ISummaryWindowService));
            global::App.Program.Open(test.Shell);
            var view = (ToolStripMenuItem)test.Shell.MainMenu.Items["CRViewMenu"];
            // Both the explorer module and the summary service add entries, ahead of the
            // other-windows submenu.
            Assert.Equal(new[] { "ShowExplorer", "ShowSummary", "CRViewOtherWindowsMenu" }, Texts(view.DropDownItems));
         }
      }
   }
}
