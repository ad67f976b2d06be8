/*
 * Tests the workspace frame, which is the start page's first frame. Its action list runs commands
 * when clicked, its startup combo writes to and follows the Shell StartupAction option without
 * echoing changes back, and its Load Last Project entry is offered only when the projects module
 * is present.
 */
using System.Linq;
using System.Windows.Forms;
using App.StartPage;
using Devart.DbForge;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.Shell;
using Xunit;

namespace Tests.App {
   public class WorkspaceTests {
      static WorkspaceControl Workspace(StartPageControls.StartPage page) => (WorkspaceControl)page.Frames.First().GetContent();

      [Fact]
      public void TheActionsRunTheirCommands() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var actions = Workspace(test.Open()).Get<ActionListBox>("lbActions");
            // The point is the middle of the second row (y = 1.5 × ItemHeight, e.g. 24 for a
            // 16-pixel row), which creates a new SQL document.
            Ui.Click(actions, new System.Drawing.Point(10, actions.ItemHeight + actions.ItemHeight / 2));
            Assert.Equal("SQLQuery", test.Shell.Documents.SelectedTab.Text.Substring(0, 8));
            // The first row opens the New Connection window, which is then closed.
            Ui.Click(actions, new System.Drawing.Point(10, actions.ItemHeight / 2));
            Assert.NotNull(Ui.Window("New Connection"));
            Ui.CloseMessages();
         }
      }

      [Fact]
      public void AtStartupShowsWritesAndFollowsTheOptionWithoutWritingItBack() {
         if (InApp.Run(this)) return;
         // CreateSql as the starting option makes the combo preselect its entry.
         using (var test = new TestShell(startupAction: "CreateSql")) {
            var combo = Workspace(test.Open()).Get<ComboBox>("cbStart");
            Assert.Equal(3, combo.Items.Count);
            Assert.Equal(StudioSR.StartPageCreateSql, combo.Text);

            combo.SelectedIndex = 0;
            Assert.Equal(StartupAction.ShowStartPage, ServiceManager.Options.GetValue("Shell", "StartupAction"));

            int changes = 0;
            ServiceManager.Options.OptionsChanged += (sender, e) => changes++;
            // An outside change to the option updates the combo, and exactly one change event
            // proves the combo did not write the value back.
            ServiceManager.Options.SetValue("Shell", "StartupAction", StartupAction.ShowEmpty);
            Assert.Equal(StudioSR.StartPageShowEmpty, combo.Text);
            Assert.Equal(1, changes);
         }
      }

      [Theory]
      [InlineData(true, 1)]
      [InlineData(false, -1)]
      public void LoadLastProjectIsOfferedOnlyWithTheProjectsModule(bool projects, int selected) {
         // The theory's arguments are passed on to InApp.Run.
         if (InApp.Run(this, new object[] { projects, selected })) return;
         using (var test = new TestShell(projects ? "<module id='" + CommonModules.ProjectsGuid + "'/>" : "", "LoadLastProject")) {
            var combo = Workspace(test.Open()).Get<ComboBox>("cbStart");
            Assert.Equal(projects ? 4 : 3, combo.Items.Count);
            // With the module, LoadLastProject matches index 1; without it, no entry matches and
            // the index is -1.
            Assert.Equal(selected, combo.SelectedIndex);
         }
      }
   }
}
