/*
 * Builds the start page from four framed views and a command menu, all added to the base control's
 * main panel. Each frame wraps an IRecentFilesView. DoFillContent has every view fill itself, and
 * DoArrangeContent places the frames and the menu by their position in the list. MinWidth and
 * MinHeight are read back from those positions, so they are meaningful only after arranging.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.DataGenerator;
using App.Menus;
using App.StartPage;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using Styling;

namespace StartPageControls
{
    /// <summary>
    /// The start page: the workspace, the recent data generation projects, the recent files and the
    /// documentation topics, each in its frame, and a menu of the application's commands.
    /// </summary>
    internal sealed class StartPage : StartPageBaseControl
    {
        /// <summary>
        /// The extension of data generation project files.
        /// </summary>
        internal const string ProjectExtension = ".dgen";
        private const int Gap = 10;
        /// <summary>
        /// The two recent lists share this width, and DoArrangeContent stacks them in one column at
        /// the same left edge.
        /// </summary>
        private const int ListWidth = 420;

        /// <summary>
        /// The list is read by index elsewhere in this class, so the AddFrame order fixes the
        /// layout: 0 workspace, 1 recent projects, 2 recent files, 3 documentation.
        /// </summary>
        private readonly List<ContentFrame> frames = new List<ContentFrame>();
        private readonly MenuGroupPanel menu;

        public StartPage(IIocContainer container)
        {
            Initialize("header.png", "footer.png", "logo.png", AnchorStyles.Top | AnchorStyles.Right);
            AddFrame("Workspace", new WorkspaceControl());
            AddFrame("Recent Projects", new DataGeneratorFileLoader(container, new ThemeDefaults()) { TypeName = ProjectExtension, Width = ListWidth });
            AddFrame("Recent Files", new RecentFiles.RecentFilesListBox() { Width = ListWidth });
            AddFrame("Documentation", new TopicListBox());

            menu = new MenuGroupPanel(MiscUtils.GetBitmap(GetType().Assembly, "menu.png"), MiscUtils.GetBitmap(GetType().Assembly, "decoration.png"), 14);
            // The menu takes the workspace frame's width, so the frames must be added before this
            // line; DoArrangeContent then puts the menu right under that frame.
            menu.Size = new Size(frames[0].Width, 160);
            menu.SetTitle("Commands");
            menu.AddItem("Standard", "NewSql", "New SQL", 0, null, null);
            menu.AddItem("Standard", "UnsupportedFeature", "More Features", 1, null, null);
            menu.LayoutItems();
            GetMainPanel().Controls.Add(menu);
        }

        internal IEnumerable<ContentFrame> Frames
        {
            get { return frames; }
        }

        internal MenuGroupPanel Menu
        {
            get { return menu; }
        }

        private void AddFrame(string caption, IRecentFilesView content)
        {
            ContentFrame frame = new ContentFrame();
            frame.Text = caption;
            frame.SetContent(content);
            frames.Add(frame);
            GetMainPanel().Controls.Add(frame);
        }

        protected override void DoFillContent()
        {
            foreach (ContentFrame frame in frames)
                frame.GetContent().Fill();
        }

        /// <summary>
        /// The workspace with the menu below it, then the two recent lists one above the other, then
        /// the documentation topics.
        /// </summary>
        protected override void DoArrangeContent()
        {
            // Example with a 50-pixel header and a 200-pixel-wide workspace: top is 60, the
            // workspace sits at (10, 60), recent projects at (220, 60), and recent files 10 pixels
            // below recent projects.
            int top = GetHeaderHeight() + Gap;
            frames[0].Location = new Point(Gap, top);
            menu.Location = new Point(Gap, frames[0].Bottom + Gap);
            frames[1].Location = new Point(frames[0].Right + Gap, top);
            frames[2].Location = new Point(frames[1].Left, frames[1].Bottom + Gap);
            frames[3].Location = new Point(frames[1].Right + Gap, top);
        }

        protected override int MinWidth
        {
            get { return frames[3].Right + Gap; }
        }

        protected override int MinHeight
        {
            // Uses the bottom of the recent files frame, the lower of the two stacked lists, plus
            // one gap and the footer.
            get { return frames[2].Bottom + Gap + GetFooterHeight(); }
        }
    }
}
