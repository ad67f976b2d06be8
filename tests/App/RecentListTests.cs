/*
 * Tests the start page's recent lists: data generation projects, plain files and comparison
 * documents. Each app test first passes itself to InApp.Run and returns at once when that reports
 * true. Otherwise it builds a TestShell with its own folder and recent list, writes files and the
 * list, opens the start page, and reads items from its frames by position. Helpers build the XML
 * by string concatenation, so names and values go in unescaped. The tests cover how item fields
 * are derived, which files are dropped, the item limit, clicks that open, activate or drop a file,
 * and when a changed list reloads.
 */
using System;
using System.IO;
using System.Linq;
using Devart.DbForge;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.Snapshot;
using Devart.Shell;
using Xunit;
using DataGenerationList = App.DataGenerator.DataGeneratorFileLoader;
using ProjectItem = RecentProjects.RecentFilesListBox.RecentFileItem;

namespace Tests.App {
   public class RecentProjectTests {
      /// <summary>
      /// Written without braces into the settings and expected back as the same Guid.
      /// </summary>
      const string Category = "6F2B9E14-3C7A-4D85-A1E0-92B4C5D7E836";

      /// <summary>
      /// Writes a project whose root wraps the given settings and returns its full path for the
      /// recent list.
      /// </summary>
      static string Project(TestShell test, string name, string settings) {
         string path = Path.Combine(test.Folder, name);
         File.WriteAllText(path, "<DataGenerationProject>" + settings + "</DataGenerationProject>");
         return path;
      }

      /// <summary>
      /// Fixes the category and database name; provider and connection are the parts the tests
      /// vary.
      /// </summary>
      static string Settings(string provider, string connection) =>
         "<Settings><Provider>" + provider + "</Provider><ConnectionString>" + connection + "</ConnectionString><CategoryId>" + Category + "</CategoryId><DatabaseName>Sales</DatabaseName></Settings>";

      /// <summary>
      /// Frame 1 of the start page holds the project list, and the cast fails if the frames change
      /// order.
      /// </summary>
      static DataGenerationList Projects(StartPageControls.StartPage page) => (DataGenerationList)page.Frames.ElementAt(1).GetContent();

      static ProjectItem[] Items(DataGenerationList list) => list.Items.Cast<ProjectItem>().ToArray();

      [Fact]
      public void AProjectShowsAsOneItemWithItsGeneratorAndDatabaseSides() {
         // When InApp.Run returns true the method returns without running its body in this call.
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            string path = Project(test, "sales.dgen", Settings("SqlServer", "Server=db1;Port=1433"));
            File.WriteAllLines(test.RecentList, new[] { path });
            var list = Projects(test.Open());
            var item = Assert.Single(Items(list));
            // Name and folder come from the path, and LastModified is the file's write time in the
            // default string form.
            Assert.Equal(("sales.dgen", test.Folder, File.GetLastWriteTime(path).ToString()), (item.Name, item.Description, item.LastModified));
            // Server and Port are joined as db1:1433, and the database name and category come from
            // the settings.
            Assert.Equal(("db1:1433", "Sales", new Guid(Category)), (item.TargetLocation, item.TargetSchemaName, item.TargetCategoryId));
            // The list's GetImage for the item's source type gives an image the size of the data
            // generator resource.
            Assert.Equal(Resource.data_generator.Size, ReflectionUtils.Invoke<System.Drawing.Image>(list, "GetImage", item.SourceType).Size);
         }
      }

      /// <summary>
      /// Data Source wins over Server and Server over Host, with a port appended as :port; with
      /// none of the three the location is empty, e.g. "Host=c;Port=5432" gives "c:5432".
      /// </summary>
      [Theory]
      [InlineData("Data Source=a;Server=b;Host=c", "a")]
      [InlineData("Server=b;Host=c", "b")]
      [InlineData("Host=c;Port=5432", "c:5432")]
      [InlineData("Initial Catalog=Sales", "")]
      public void TheServerIsTheFirstOfDataSourceServerAndHost(string connection, string server) {
         if (InApp.Run(this, new object[] { connection, server })) return;
         using (var test = new TestShell()) {
            File.WriteAllLines(test.RecentList, new[] { Project(test, "p.dgen", Settings("SqlServer", connection)) });
            Assert.Equal(server, Assert.Single(Items(Projects(test.Open()))).TargetLocation);
         }
      }

      [Fact]
      public void FilesThatCannotBeShownAreLeftOutAndTheCountIsLimited() {
         if (InApp.Run(this)) return;
         // Caps the list at two shown items.
         using (var test = new TestShell(mruItemsCount: 2)) {
            // Files without a provider or connection, with an unknown provider, without .dgen,
            // missing, or with a bad category are dropped; the malformed broken.dgen is kept, and
            // the cap stops after first.dgen.
            File.WriteAllLines(test.RecentList, new[] {
               Project(test, "no-provider.dgen", "<Settings><ConnectionString>Server=a</ConnectionString></Settings>"),
               Project(test, "no-connection.dgen", "<Settings><Provider>SqlServer</Provider></Settings>"),
               Project(test, "unknown-provider.dgen", Settings("Oracle", "Server=a")),
               Project(test, "other.txt", Settings("SqlServer", "Server=a")),
               Path.Combine(test.Folder, "gone.dgen"),
               Project(test, "broken.dgen", "<Settings><Provider>"),
               Project(test, "bad-category.dgen", Settings("SqlServer", "Server=a").Replace(Category, "not-a-guid")),
               Project(test, "first.dgen", Settings("SqlServer", "Server=a")),
               Project(test, "second.dgen", Settings("SqlServer", "Server=b")) });
            var list = Projects(test.Open());
            Assert.Equal(new[] { "broken.dgen", "first.dgen" }, Items(list).Select(i => i.Name));
            // The malformed file is listed but has no location.
            Assert.Null(Items(list)[0].TargetLocation);

            // This list is filled and disposed before the option changes, so it must keep its two
            // items.
            var disposed = new DataGenerationList(ServiceManager.Container, null) { TypeName = ".dgen" };
            disposed.Fill();
            disposed.Dispose();
            // Raising MruItemsCount refills the live list at once with second.dgen included.
            ServiceManager.Options.SetValue("Shell", "MruItemsCount", 10);
            Assert.Equal(new[] { "broken.dgen", "first.dgen", "second.dgen" }, Items(list).Select(i => i.Name));
            Assert.Equal(2, Items(disposed).Length);
         }
      }

      [Fact]
      public void AClickOpensActivatesOrDropsAMissingFile() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            string path = Project(test, "sales.dgen", Settings("SqlServer", "Server=a"));
            File.WriteAllLines(test.RecentList, new[] { path });
            var page = test.Open();
            var list = Projects(page);
            // Clicking the first item opens the project in a tab.
            Ui.Click(list, new System.Drawing.Point(5, 5));
            Assert.Equal("sales.dgen", test.Shell.Documents.SelectedTab.Text);

            // Showing the start page reloads the list; the pump waits until it again holds the one
            // path.
            ServiceManager.Commands.InvokeCommand("ShowStartPage", "Standard", null);
            Ui.Pump(() => Items(list).Length == 1 && Items(list)[0].FullPath == path);
            // A second click activates the open document rather than opening another, so the tab
            // count stays at two.
            Ui.Click(list, new System.Drawing.Point(5, 5));
            Assert.Equal("sales.dgen", test.Shell.Documents.SelectedTab.Text);
            Assert.Equal(2, test.Shell.Documents.TabCount);

            test.Shell.Documents.SelectedTab.Controls[0].Text += "-- edited";
            ServiceManager.Commands.InvokeCommand("ShowStartPage", "Standard", null);
            Ui.Pump();
            // After the file is deleted, a click shows a message naming the path and the list
            // falls back to the single no-recent-projects placeholder.
            File.Delete(path);
            Ui.Click(list, new System.Drawing.Point(5, 5));
            Assert.Contains(path, Ui.Message());
            Assert.Equal(StudioSR.RecentFilesControl_NoRecentProjects, Assert.Single(Items(list)).Name);
            Ui.CloseMessages();
         }
      }

      [Fact]
      public void AChangedListReloadsAtOnceWhenVisibleElseOnTheTimerOnceItCan() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var page = test.Open();
            var list = Projects(page);
            string first = Project(test, "first.dgen", Settings("SqlServer", "Server=a"));
            // Opening a file while the list is showing reloads it at once.
            ServiceManager.UIShell.OpenEditor(first);
            Assert.Equal("first.dgen", Assert.Single(Items(list)).Name);

            string second = Project(test, "second.dgen", Settings("SqlServer", "Server=a"));
            // With the editor now in front, the second open leaves the list as it was.
            ServiceManager.UIShell.OpenEditor(second);
            Assert.Equal("first.dgen", Assert.Single(Items(list)).Name);
            // Showing the start page does not reload the list at once, but the pump sees it reach
            // two items, newest first.
            ServiceManager.Commands.InvokeCommand("ShowStartPage", "Standard", null);
            Assert.Single(Items(list));
            Ui.Pump(() => Items(list).Length == 2);
            Assert.Equal(new[] { "second.dgen", "first.dgen" }, Items(list).Select(i => i.Name));
         }
      }
   }
}

namespace Tests.App {
   public class RecentFileTests {
      /// <summary>
      /// Frame 2 holds the plain recent-files list.
      /// </summary>
      static RecentFiles.RecentFilesListBox Files(StartPageControls.StartPage page) => (RecentFiles.RecentFilesListBox)page.Frames.ElementAt(2).GetContent();

      static RecentFiles.RecentFileItem[] Items(RecentFiles.RecentFilesListBox list) => list.Items.Cast<RecentFiles.RecentFileItem>().ToArray();

      /// <summary>
      /// Clicks the first item where its title is hit.
      /// </summary>
      static void ClickFirst(RecentFiles.RecentFilesListBox list) {
         // Probes y from 0 to 59 at x 60 through IndexFromPointCustom; First throws if no such y
         // is found in that range.
         int y = Enumerable.Range(0, 60).First(v => ReflectionUtils.Invoke<int>(list, "IndexFromPointCustom", 60, v) == 0);
         Ui.Click(list, new System.Drawing.Point(60, y));
      }

      [Fact]
      public void FilesShowByTheFactoryAndAClickOpensActivatesOrDropsAMissingFile() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            string path = Path.Combine(test.Folder, "query.sql");
            File.WriteAllText(path, "SELECT 1");
            // gone.sql does not exist and is left out, so only query.sql remains, titled by its
            // file name.
            File.WriteAllLines(test.RecentList, new[] { Path.Combine(test.Folder, "gone.sql"), path });
            var list = Files(test.Open());
            var item = Assert.Single(Items(list));
            Assert.Equal(("query.sql", path, false), (item.GetTitle(), item.Path, item.IsEmpty()));
            Assert.NotNull(item.GetImage());

            // The first click opens the file, and after the reload the second only activates it,
            // so two tabs remain.
            ClickFirst(list);
            Assert.Equal("query.sql", test.Shell.Documents.SelectedTab.Text);
            ServiceManager.Commands.InvokeCommand("ShowStartPage", "Standard", null);
            Ui.Pump(() => Items(list).Length == 1);
            ClickFirst(list);
            Assert.Equal(2, test.Shell.Documents.TabCount);

            test.Shell.Documents.SelectedTab.Controls[0].Text += "-- edited";
            ServiceManager.Commands.InvokeCommand("ShowStartPage", "Standard", null);
            Ui.Pump();
            // Deleting the file makes the next click show a message with its path and leave one
            // empty placeholder.
            File.Delete(path);
            ClickFirst(list);
            Assert.Contains(path, Ui.Message());
            var placeholder = Assert.Single(Items(list));
            Assert.Equal((StudioSR.RecentFilesControl_NoRecentFiles, true), (placeholder.GetTitle(), placeholder.IsEmpty()));
            Ui.CloseMessages();
         }
      }

      /// <summary>
      /// The dark (text) pixels of the list's area that the page shows: on screen, and as the list draws itself.
      /// </summary>
      static (int screen, int drawn) TextPixels(System.Windows.Forms.Control list, System.Windows.Forms.Control page) {
         // Only the part of the list inside the page's client area is compared, since the list may
         // reach past what the page shows.
         var shown = System.Drawing.Rectangle.Intersect(list.RectangleToScreen(list.ClientRectangle), page.RectangleToScreen(page.ClientRectangle));
         using (var screen = new System.Drawing.Bitmap(shown.Width, shown.Height))
         using (var drawn = new System.Drawing.Bitmap(list.Width, list.Height)) {
            using (var g = System.Drawing.Graphics.FromImage(screen))
               g.CopyFromScreen(shown.Location, System.Drawing.Point.Empty, shown.Size);
            list.DrawToBitmap(drawn, new System.Drawing.Rectangle(System.Drawing.Point.Empty, list.Size));
            // Both bitmaps are counted over the shown size from their top-left corner, and pixels
            // below brightness 0.4 count as dark; a 200 by 100 area checks 20000 pixels.
            int dark(System.Drawing.Bitmap image) => Enumerable.Range(0, shown.Width * shown.Height)
               .Count(i => image.GetPixel(i % shown.Width, i / shown.Width).GetBrightness() < 0.4f);
            return (dark(screen), dark(drawn));
         }
      }

      [Fact]
      public void TheItemsStayOnScreenWhenAWindowOverPartOfTheListCloses() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var files = new[] { "first.dgen", "query.sql" }.Select(name => Path.Combine(test.Folder, name)).ToArray();
            foreach (string file in files)
               File.WriteAllText(file, "");
            File.WriteAllLines(test.RecentList, files);
            // The main window is placed at the screen origin so the list lies on screen where
            // CopyFromScreen reads.
            test.Shell.Window.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            test.Shell.Window.Location = System.Drawing.Point.Empty;
            var page = test.Open();
            var list = Files(page);
            // A condition that never holds just runs the UI for the given time, here one second,
            // to let painting settle.
            Ui.Pump(() => false, 1);
            // A borderless form covers a 100 by 20 patch of the list at (100, 20) in list
            // coordinates; it shows for half a second and is disposed when the using block ends.
            using (var over = new System.Windows.Forms.Form { FormBorderStyle = System.Windows.Forms.FormBorderStyle.None, ShowInTaskbar = false,
               StartPosition = System.Windows.Forms.FormStartPosition.Manual, Bounds = list.RectangleToScreen(new System.Drawing.Rectangle(100, 20, 100, 20)) }) {
               over.Show();
               Ui.Pump(() => false, 0.5);
            }
            Ui.Pump(() => false, 0.5);
            var (screen, drawn) = TextPixels(list, page);
            // The screen must show 80 to 120 percent of the dark pixels the list draws itself,
            // which means the uncovered patch was repainted.
            Assert.InRange(screen, drawn * 0.8, drawn * 1.2);
         }
      }

      [Fact]
      public void AChangedListReloadsAtOnceWhenVisibleElseOnTheTimerOnceItCan() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var list = Files(test.Open());
            // An empty history shows a single placeholder item.
            Assert.True(Assert.Single(Items(list)).IsEmpty());
            string first = Path.Combine(test.Folder, "first.sql"), second = Path.Combine(test.Folder, "second.sql");
            File.WriteAllText(first, "");
            File.WriteAllText(second, "");
            ServiceManager.UIShell.OpenEditor(first);
            Assert.Equal("first.sql", Assert.Single(Items(list)).GetTitle());
            // The second open does not reach the list until the start page is shown again, and
            // after the pump the newest file comes first.
            ServiceManager.UIShell.OpenEditor(second);
            Assert.Single(Items(list));
            ServiceManager.Commands.InvokeCommand("ShowStartPage", "Standard", null);
            Ui.Pump(() => Items(list).Length == 2);
            Assert.Equal(new[] { "second.sql", "first.sql" }, Items(list).Select(i => i.GetTitle()));
         }
      }
   }

   public class ComparisonDocumentTests {
      /// <summary>
      /// Returns the trimmed file text as the database name; registered as ISnapshotInfoReader so
      /// snapshot sides read their names this way.
      /// </summary>
      public class Snapshots : ISnapshotInfoReader {
         class Info : ISnapshotInfo {
            public string DatabaseName { get; set; }
         }

         public ISnapshotInfo ReadSnapshotInfo(string fileName) => new Info { DatabaseName = File.ReadAllText(fileName).Trim() };
      }

      /// <summary>
      /// Braced form here, unlike the project tests; both parse to the same Guid.
      /// </summary>
      const string Category = "{6F2B9E14-3C7A-4D85-A1E0-92B4C5D7E836}";

      /// <summary>
      /// Null content gives an empty element and a null type omits the attribute; for example,
      /// Side("Target", null, null) gives &lt;Target/&gt;.
      /// </summary>
      static string Side(string name, string type, string content) =>
         content == null ? "<" + name + "/>" : "<" + name + (type == null ? "" : " Type='" + type + "'") + ">" + content + "</" + name + ">";

      static string Document(TestShell test, string name, string source, string target, string mapping = "") {
         string path = Path.Combine(test.Folder, name + ".scomp");
         File.WriteAllText(path, "<CompareDocument><Properties><DatabaseProvider>SqlServer</DatabaseProvider></Properties>" + source + target + mapping + "</CompareDocument>");
         return path;
      }

      /// <summary>
      /// Each pair is source=target, and a ! anywhere marks it excluded; "hr=people!" gives
      /// SourceName hr, TargetName people! and Included false.
      /// </summary>
      static string Mapping(params string[] pairs) =>
         "<Mapping><Schemas>" + string.Concat(pairs.Select(p => "<Object SourceName='" + p.Split('=')[0] + "' TargetName='" + p.Split('=')[1] + "' Included='" + (p.Contains("!") ? "false" : "true") + "'/>")) + "</Schemas></Mapping>";

      /// <summary>
      /// Fills a fresh list limited to .scomp without opening a start page and returns its items.
      /// </summary>
      static ProjectItem[] Load(TestShell test, params string[] files) {
         File.WriteAllLines(test.RecentList, files);
         var list = new RecentProjects.RecentFilesListBox(ServiceManager.Container, null) { TypeName = ".scomp" };
         list.Fill();
         return list.Items.Cast<ProjectItem>().ToArray();
      }

      [Fact]
      public void ADocumentReadsIntoOneItemWithBothSides() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            ((IIocContainerBuilder)ServiceManager.Container).RegisterSingletone(typeof(Snapshots), typeof(ISnapshotInfoReader));
            // The snapshot files hold the names the registered reader returns, Archive and
            // Versioned.
            File.WriteAllText(Path.Combine(test.Folder, "target.snap"), "Archive");
            Directory.CreateDirectory(Path.Combine(test.Folder, "work"));
            File.WriteAllText(Path.Combine(test.Folder, "work", "db.snap"), "Versioned");
            var items = Load(test,
               Document(test, "mapped", Side("Source", "Database", "<ConnectionString>Host=src;Port=5432</ConnectionString><Category>" + Category + "</Category>"),
                  Side("Target", null, "<ConnectionString>Server=tgt</ConnectionString>"), Mapping("dbo=sales", "hr=people!")),
               Document(test, "snapshots", Side("Source", "VersionControl", "<Connection><WorkingFolder>" + Path.Combine(test.Folder, "work") + "</WorkingFolder></Connection><File>db.snap</File><Revision>42</Revision>"),
                  Side("Target", "Snapshot", "<File>" + Path.Combine(test.Folder, "target.snap") + "</File>")));
            Assert.Equal(2, items.Length);
            var mapped = items[0];
            // Only the included dbo=sales pair counts, so one schema pair gives the single-schema
            // caption.
            Assert.Equal((StorageType.Database, "src:5432", "dbo", "Schema:", new Guid(Category)), (mapped.SourceType, mapped.SourceLocation, mapped.SourceSchemaName, mapped.SourceCaption, mapped.SourceCategoryId));
            Assert.Equal((StorageType.Database, "tgt", "sales"), (mapped.TargetType, mapped.TargetLocation, mapped.TargetSchemaName));
            var snapshots = items[1];
            // A version-control side shows the file name without its extension and the read name
            // with the revision.
            Assert.Equal((StorageType.VersionControl, "db", "Versioned (revision 42)"), (snapshots.SourceType, snapshots.SourceLocation, snapshots.SourceSchemaName));
            // A snapshot side shows its file name without the extension and the name read from the
            // file.
            Assert.Equal((StorageType.Snapshot, "target", "Archive"), (snapshots.TargetType, snapshots.TargetLocation, snapshots.TargetSchemaName));
         }
      }

      [Fact]
      public void NoneOrSeveralSchemaPairsGiveTheMultipleSchemasCaption() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            string source = Side("Source", null, "<ConnectionString>Server=a</ConnectionString>"), target = Side("Target", null, "<ConnectionString>Server=b</ConnectionString>");
            var items = Load(test, Document(test, "none", source, target), Document(test, "several", source, target, Mapping("a=b", "c=d")));
            // No mapping and two included pairs both give the multiple-schemas caption and no
            // schema name.
            Assert.All(items, item => Assert.Equal((SR.MultipleSchemas, SR.MultipleSchemas, null), (item.SourceCaption, item.TargetCaption, item.SourceSchemaName)));
            Assert.Equal(2, items.Length);
         }
      }

      [Fact]
      public void IncompleteMalformedAndProjectDocumentsAreDropped() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            string source = Side("Source", null, "<ConnectionString>Server=a</ConnectionString>");
            string malformed = Path.Combine(test.Folder, "malformed.scomp");
            File.WriteAllText(malformed, "<CompareDocument><Properties>");
            // A missing target, sides without a location, and a malformed file are all dropped,
            // leaving only the placeholder.
            var items = Load(test,
               Document(test, "no-target", source, Side("Target", null, null)),
               Document(test, "no-location", Side("Source", null, "<Other/>"), Side("Target", null, "<Other/>")),
               malformed);
            Assert.Equal(StudioSR.RecentFilesControl_NoRecentProjects, Assert.Single(items).Name);

            // A bad category and a Project-type side also drop their documents, so only kept.scomp
            // remains.
            var kept = Load(test,
               Document(test, "bad-category", Side("Source", null, "<Category>not-a-guid</Category>"), source.Replace("Source", "Target")),
               Document(test, "project", Side("Source", "Project", "<Path>sales.proj</Path>"), source.Replace("Source", "Target")),
               Document(test, "kept", source, source.Replace("Source", "Target")));
            Assert.Equal("kept.scomp", Assert.Single(kept).Name);
         }
      }
   }
}
