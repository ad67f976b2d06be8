/*
 * Exercises the start page's parts inside a running shell: the menu panel's layout and command
 * items, the documentation list's truncation and hit testing, frame sizing, painting and resizing,
 * the deferred fill, image panels, hover and link labels, and error reports. Most tests return
 * early when InApp.Run(this) reports true, so their bodies only run when it yields false. They
 * then build a TestShell whose Open returns the start page, and the shell is disposed at the end
 * of the using block. Protected handlers are reached through ReflectionUtils, and results are read
 * back from Ui.Message or from rendered bitmaps.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Controls;
using App.Menus;
using Devart.DbForge;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.StartPage;
using Devart.Shell;
using ImageControls;
using Xunit;

namespace Tests.App {
   public class MenuPanelTests {
      [Fact]
      public void TheStartPagesMenuLaysOutItsItemsAndRunsTheirCommands() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var menu = test.Open().Menu;
            var header = menu.Get<ImagePanel>("headerImage");
            var title = menu.Get<Label>("titleLabel");
            // The header is centred horizontally: a 200-wide menu and a 120-wide header give a
            // left of (200 - 120) / 2 = 40, and the integer division rounds odd gaps down.
            Assert.Equal((menu.Width - header.Width) / 2, header.Left);
            // The title spans the whole menu width and starts exactly at the header's bottom edge.
            Assert.Equal((menu.Width, header.Bottom), (title.Width, title.Top));
            // The command items are taken from the menu's last child control, and the Cast
            // requires every child there to be a CommandItem.
            var items = menu.Controls.Cast<Control>().Last().Controls.Cast<CommandItem>().ToArray();
            Assert.Equal(new[] { "New SQL", "More Features" }, items.Select(i => i.Text));
            // The second item sits directly below the first, with the same left edge and no gap.
            Assert.Equal((items[0].Left, items[0].Bottom), (items[1].Left, items[1].Top));

            // OnClick is protected, so it is invoked by reflection; the first item must open a
            // query document whose tab text begins with "SQLQuery".
            ReflectionUtils.InvokeVoid(items[0], "OnClick", new object[] { EventArgs.Empty });
            Assert.StartsWith("SQLQuery", test.Shell.Documents.SelectedTab.Text);
            ReflectionUtils.InvokeVoid(items[1], "OnClick", new object[] { EventArgs.Empty });
            Assert.Equal(ErrorsRes.FeatureNotSupported, Ui.Message());
            // The open message is closed so it cannot be read by a later Ui.Message call.
            Ui.CloseMessages();
         }
      }
   }

   public class TopicTests {
      [Fact]
      public void TheDocumentationFrameShowsTheResourcesTopicsAndOnlyANameIsAHit() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var topics = (TopicListBox)test.Open().Frames.Last().GetContent();
            // Expected topics come from the resource embedded in TopicListBox's own assembly;
            // order matters, and each entry is compared as "name|description".
            var resource = System.Xml.Linq.XDocument.Load(typeof(TopicListBox).Assembly.GetManifestResourceStream("DocumentationTopics.xml"));
            Assert.Equal(resource.Root.Elements("Topic").Select(t => (string)t.Element("Name") + "|" + (string)t.Element("Description")),
               topics.Items.Cast<HelpTopic>().Select(t => t.Name + "|" + t.Description));

            // The arguments sit in a variable because reflection writes the by-ref fourth argument
            // back into this array, so name[3] reports afterwards whether the text was truncated.
            var name = new object[] { topics.CreateGraphics(), ((HelpTopic)topics.Items[0]).Name, 20, false };
            SizeF truncated = ReflectionUtils.Invoke<SizeF>(topics, "MeasureText", name);
            Assert.True((bool)name[3]);
            // The truncated width must fit within 20 minus pointsWidth, with one pixel of slack.
            Assert.InRange(truncated.Width, 0, 20 - topics.Get<float>("pointsWidth") + 1);

            var bold = VisualStyleConstants.FontUIBold;
            SizeF first = topics.CreateGraphics().MeasureString(((HelpTopic)topics.Items[0]).Name, bold);
            // The hit test is private, so it is called by reflection with client coordinates.
            int hit(int x, int y) => ReflectionUtils.Invoke<int>(topics, "IndexFromPointCustom", x, y);
            Assert.Equal(0, hit(5, 3));
            // Points 5 pixels right of the bold name, or 4 pixels below its height, return -1, so
            // only the drawn name counts as a hit and not the rest of the row.
            Assert.Equal(-1, hit((int)first.Width + 5, 3));
            Assert.Equal(-1, hit(5, (int)first.Height + 4));
         }
      }
   }

   public class FrameTests {
      [Fact]
      public void AFrameFitsItsContentPaintsItsBoxAndRepaintsItsBandsOnResize() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var frame = test.Open().Frames.First();
            var content = (Control)frame.GetContent();
            // The frame adds 32 to the content's width and 43 + 16 to its height, so a 200 x 100
            // content gives a 232 x 159 frame.
            Assert.Equal(new Size(content.Width + 32, content.Height + 43 + 16), frame.Size);
            Assert.Equal(Color.White.ToArgb(), frame.GetBackColor(0.5f, 0.5f).ToArgb());
            new StartPageControls.StartPage(ServiceManager.Container).Dispose();

            using (var shot = new Bitmap(frame.Width, frame.Height))
            using (var g = Graphics.FromImage(shot)) {
               // Black is the background, so any pixel the handler does not paint stays black.
               g.Clear(Color.Black);
               IntPtr hdc = g.GetHdc();
               // 0x0014 is WM_ERASEBKGND, with the bitmap's device context as wParam; the handler
               // returns true because it paints the whole box itself.
               var erase = Message.Create(frame.Handle, 0x0014, hdc, IntPtr.Zero);
               Assert.True(StartPageControls.StartPageBaseControl.HandleFramePaint(frame, ref erase));
               // The device context is released before GetPixel reads the bitmap back.
               g.ReleaseHdc(hdc);
               Assert.Equal(Color.FromArgb(0x52, 0x7F, 0xBD).ToArgb(), shot.GetPixel(8, 20).ToArgb());
               // Somewhere in columns 16 to 75 of row 22, a pixel's red channel is above 200.
               Assert.Contains(Enumerable.Range(16, 60), x => shot.GetPixel(x, 22).R > 200);
            }

            var invalidated = new System.Collections.Generic.List<Rectangle>();
            frame.Invalidated += (sender, e) => invalidated.Add(e.InvalidRect);
            // 0x0005 is WM_SIZE: lParam packs the height into the high word and the width into the
            // low word, and here the width grows by 20.
            var size = Message.Create(frame.Handle, 0x0005, IntPtr.Zero, (IntPtr)((frame.Height << 16) | (frame.Width + 20)));
            // The size message returns false, so normal processing continues, but the handler must
            // still invalidate the rightmost 36-pixel band at full height.
            Assert.False(StartPageControls.StartPageBaseControl.HandleFramePaint(frame, ref size));
            Assert.Contains(new Rectangle(frame.Width - 36, 0, 36, frame.Height), invalidated);
         }
      }

      [Fact]
      public void AFillWaitsUntilThePageIsVisibleAndSizersGiveScrollBars() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            var page = test.Open();
            var projects = (global::App.DataGenerator.DataGeneratorFileLoader)page.Frames.ElementAt(1).GetContent();
            // Clearing the list first makes a later refill visible as a change in its count.
            projects.Items.Clear();
            page.Visible = false;
            // With the page hidden, RefreshContent(false) must not fill the list yet.
            ReflectionUtils.InvokeVoid(page, "RefreshContent", new object[] { false });
            Assert.Empty(projects.Items);
            // Showing the page runs the postponed fill, which yields exactly one item.
            page.Visible = true;
            Assert.Single(projects.Items);

            test.Shell.Window.Size = new Size(400, 300);
            // Messages are pumped so that layout runs at the smaller size before the scroll bars
            // are checked.
            Ui.Pump();
            Assert.True(page.HorizontalScroll.Visible && page.VerticalScroll.Visible);
         }
      }

      [Fact]
      public void PanelsTileTheirImageAndFitTheirImage() {
         var image = new Bitmap(10, 10);
         using (var g = Graphics.FromImage(image))
            g.Clear(Color.Red);
         using (var panel = new TiledBackgroundPanel(image) { Width = 50, Tiled = true, BackColor = Color.White })
         using (var shot = new Bitmap(50, 10)) {
            panel.DrawToBitmap(shot, new Rectangle(0, 0, 50, 10));
            // The image is 10 pixels wide, so x = 45 lies in the fifth tile and is red only if the
            // image is repeated rather than drawn once.
            Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(45, 5).ToArgb());
         }

         using (var panel = new ImagePanel()) {
            panel.ApplyImage(new Bitmap(20, 12));
            // ApplyImage resizes the panel to the image's 20 x 12.
            Assert.Equal(new Size(20, 12), panel.Size);
         }
      }
   }

   public class LabelTests {
      [Fact]
      public void HoverSwapsTheImageAndAForcedHoverHolds() {
         Image normal = new Bitmap(10, 10), hover = new Bitmap(12, 12);
         using (var label = new HyperlinkLabel { Image = normal, HoverImage = hover }) {
            ReflectionUtils.InvokeVoid(label, "OnMouseEnter", new object[] { EventArgs.Empty });
            Assert.Same(hover, label.Image);
            ReflectionUtils.InvokeVoid(label, "OnMouseLeave", new object[] { EventArgs.Empty });
            Assert.Same(normal, label.Image);
            // HoverActive keeps the hover image even after the mouse leaves.
            label.HoverActive = true;
            ReflectionUtils.InvokeVoid(label, "OnMouseLeave", new object[] { EventArgs.Empty });
            Assert.Same(hover, label.Image);
         }
      }

      [Fact]
      public void AMailLinkGoesToTheMailHandlerAndOtherLinksOpenWithTheirSource() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            test.Open();
            using (var label = new HyperlinkLabel { Url = "mailto:support@site.example" }) {
               // A mailto link goes to the mail handler, which throws a Win32Exception here;
               // Record.Exception captures it, and no message must appear.
               Assert.IsType<System.ComponentModel.Win32Exception>(Record.Exception(() => ReflectionUtils.InvokeVoid(label, "OnClick", new object[] { EventArgs.Empty })));
               Assert.Null(Ui.Message());
               label.Url = "http://site.example/page";
               ReflectionUtils.InvokeVoid(label, "OnClick", new object[] { EventArgs.Empty });
               // Other links are opened with "?source=startpage" appended, which shows up in the
               // resulting message.
               Assert.Contains("http://site.example/page?source=startpage", Ui.Message());
               Ui.CloseMessages();
            }
         }
      }

      [Fact]
      public void ACustomLabelFitsItsTextAndIconAndALinkLabelClicksOnMouseUp() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell())
         using (var label = new CustomLinkLabel { Text = "Link text" }) {
            int textWidth = label.Width;
            label.ImageId = 7;
            // Setting an image id widens the label by a 16-pixel icon plus a 4-pixel gap, so a
            // 50-wide text becomes 70.
            Assert.Equal(textWidth + 16 + 4, label.Width);
            // Image 7 is filled red in place, so the icon's pixels can be told apart from the
            // text's in the rendered label.
            using (var g = Graphics.FromImage(ServiceManager.Images.GetImage(7)))
               g.Clear(Color.Red);
            label.LinkColor = Color.Blue;
            label.PressedLinkColor = Color.Lime;
            using (var shot = new Bitmap(label.Width, label.Height)) {
               void paint(Rectangle clip) {
                  using (var g = Graphics.FromImage(shot)) {
                     g.Clear(Color.White);
                     ReflectionUtils.InvokeVoid(label, "OnPaint", new object[] { new PaintEventArgs(g, clip) });
                  }
               }
               // The scan starts at x = 20, just past the icon and its gap, so it looks only at
               // the text area.
               bool shows(Func<Color, bool> color) => Enumerable.Range(20, label.Width - 20).Any(x => Enumerable.Range(0, label.Height).Any(y => color(shot.GetPixel(x, y))));
               // The clip covers only the right half, yet the icon at x = 2 must still be red and
               // the text must show blue link colour with no red.
               paint(new Rectangle(label.Width / 2, 0, label.Width - label.Width / 2, label.Height));
               Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(2, label.Height / 2).ToArgb());
               Assert.False(shows(c => c.R > 200 && c.G < 100 && c.B < 100));
               Assert.True(shows(c => c.B > 150 && c.R < 100 && c.G < 100));

               int clicks = 0;
               label.LinkClicked += (sender, e) => clicks++;
               // Pressing the mouse switches the text to the lime pressed colour without raising
               // LinkClicked, which fires only on mouse up.
               Ui.Click(label, new Point(2, 2), "OnMouseDown");
               paint(new Rectangle(Point.Empty, label.Size));
               Assert.True(shows(c => c.G > 150 && c.R < 100 && c.B < 100));
               Ui.Click(label, new Point(2, 2), "OnMouseUp");
               Assert.Equal(1, clicks);
            }
         }
      }
   }

   public class ErrorReportTests {
      [Fact]
      public void ConnectionsGoToTheActivationSectionOfAReportOnly() {
         if (InApp.Run(this)) return;
         using (var test = new TestShell()) {
            test.Open();
            // HandleException shows a report as a message, which is read back as plain text.
            ServiceManager.HandleException(this, new InvalidOperationException("broken"));
            string report = Ui.Message();
            int activation = report.IndexOf("[ActivationInfo]");
            Assert.True(activation > report.IndexOf("broken"));
            // "Connections:" must begin on the line right after the header: a header at 100 with a
            // 16-character tag and a two-character newline puts it at 118.
            Assert.Equal(activation, report.IndexOf("Connections:") - "[ActivationInfo]".Length - Environment.NewLine.Length);
            // The connection text must lie in the activation section, compared case-insensitively,
            // and the word "secret" must appear nowhere in the report.
            Assert.Contains("data source=localhost;user id=sa", report.Substring(activation), StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("secret", report);
            Ui.CloseMessages();
         }
      }
   }
}
