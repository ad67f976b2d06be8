/*
 * Builds the shared frame of a start page as a scrollable tool window: an optional tiled footer
 * strip, a main panel showing a header image or a tiled background under a separate header panel,
 * and a logo link. Bitmaps, brushes and the caption font are loaded once into static fields that
 * all instances share, and the brushes are released when the last instance is disposed. On load,
 * subclasses fill and arrange their content through DoFillContent and DoArrangeContent while
 * repainting is held back, and two 1-pixel sizer controls then set the minimum scroll area. The
 * nested ContentFrame wraps a recent-files view in a group-box border cut from the shared
 * groupbox.png bitmap. BuildLayout must run before any frame paints, because that bitmap and the
 * caption font are loaded there.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Devart.Common;
using Devart.Shell;
using App.Controls;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using static Devart.Shell.ServiceManager;
using System.Windows.Forms.VisualStyles;

namespace StartPageControls
{
    /// <summary>
    /// Subclasses call Initialize or BuildLayout, override DoFillContent, DoArrangeContent,
    /// MinWidth and MinHeight, and add items through AddPanelItem.
    /// </summary>
    internal abstract class StartPageBaseControl : ToolWindowControl
    {
        /// <summary>
        /// Caption text is drawn at (borderWidth + X, Y), so (16, 14) from the frame's top-left
        /// corner.
        /// </summary>
        private static Point captionOffset = new Point(0, 14);
        private static Bitmap headerBitmap;
        private static Bitmap footerBitmap;
        private static Bitmap groupBoxBitmap;
        private static SolidBrush backBrush;
        private static SolidBrush captionBrush;
        private static Font captionFont;
        /// <summary>
        /// Measured in pixels, because the font is created with GraphicsUnit.Pixel.
        /// </summary>
        private static float captionFontSize = 13.0f;
        private static int headerHeight = 92;
        private static int frameInset = 0;
        /// <summary>
        /// Width or height, in bitmap pixels, of the strip that is stretched to fill each edge of
        /// the group-box frame.
        /// </summary>
        private static int stretchSampleSize = 2;
        private static int centerWidth;
        private static int centerHeight;
        private static int borderWidth = 16;
        private static int captionHeight = 43;
        private static int bottomBorderHeight = 16;
        /// <summary>
        /// Counts live instances: incremented in the constructor and decremented in Dispose, where
        /// zero releases the shared brushes.
        /// </summary>
        private static int instanceCount;

        private TiledBackgroundPanel mainPanel;
        private TiledBackgroundPanel headerPanel;
        private TiledBackgroundPanel footerPanel;
        private TiledBackgroundPanel footerStripePanel;
        private Control verticalSizer;
        private Control horizontalSizer;

        /// <summary>
        /// Set when a refresh is asked for while the control cannot take focus; OnVisibleChanged
        /// retries the refresh once this is set.
        /// </summary>
        private bool fillPending;
        /// <summary>
        /// While false, WndProc swallows message 0x000F so half-built content is not drawn. It is a
        /// plain flag, not a counter, so any inner finally block turns painting back on.
        /// </summary>
        private bool paintEnabled = true;

        public StartPageBaseControl()
			: base()
        {
            instanceCount++;
        }

        /// <summary>
        /// Shorthand for a layout with no tiled background and no footer stripe, so the header
        /// bitmap itself becomes the main panel's background.
        /// </summary>
        protected void Initialize(string headerImage, string footerImage, string logoImage, AnchorStyles logoAnchor)
        {
            BuildLayout(headerImage, null, footerImage, null, logoImage, logoAnchor);
        }

        /// <summary>
        /// Loads shared resources first and then builds the child panels under SuspendLayout. Every
        /// shared bitmap is loaded only when still null, so later instances reuse the first
        /// instance's images whatever names they pass.
        /// </summary>
        protected void BuildLayout(string headerImage, string backgroundImage, string footerImage, string footerStripeImage, string logoImage, AnchorStyles logoAnchor)
        {
            Size = new Size(640, 480);
            frameInset = 0;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // headerHeight takes the bitmap's height only on this first load; GetHeaderHeight
            // returns it for every instance.
            if (headerBitmap == null)
            {
                headerBitmap = MiscUtils.GetBitmap(assembly, headerImage);
                headerHeight = headerBitmap.Height;
            }
            // A null footerImage also clears the static footer bitmap, which every instance
            // shares.
            if (footerImage != null)
            {
                if (footerBitmap == null)
                {
                    footerBitmap = MiscUtils.GetBitmap(assembly, footerImage);
                }
            }
            else
            {
                footerBitmap = null;
            }
            // The frame layout reads its corner, edge and center regions from this bitmap at fixed
            // offsets, so HandleFramePaint and ContentFrame both depend on it being loaded here.
            if (groupBoxBitmap == null)
            {
                groupBoxBitmap = MiscUtils.GetBitmap(assembly, "groupbox.png");
            }
            if (groupBoxBitmap != null)
            {
                // The top-left pixel gives the control's back color. It has to be set before
                // backBrush is created just below, which copies BackColor.
                BackColor = groupBoxBitmap.GetPixel(0, 0);
                // For example, a 100x100 group box bitmap gives centerWidth 100 - 32 = 68 and
                // centerHeight 100 - 43 - 16 = 41, the area DrawBackground stretches.
                centerWidth = groupBoxBitmap.Width - borderWidth * 2;
                centerHeight = groupBoxBitmap.Height - captionHeight - bottomBorderHeight;
            }
            if (backBrush == null)
            {
                backBrush = new SolidBrush(BackColor);
            }
            if (captionBrush == null)
            {
                captionBrush = new SolidBrush(Color.White);
            }
            if (captionFont == null)
            {
                WinUtils.FixFPU();
                captionFont = new Font("Arial", captionFontSize, FontStyle.Bold, GraphicsUnit.Pixel);
            }
            // Layout is suspended while panels are added and docked, and resumed with false so no
            // layout pass runs there.
            SuspendLayout();
            if (footerBitmap != null)
            {
                footerPanel = new TiledBackgroundPanel(footerBitmap);
                footerPanel.Tiled = true;
                footerPanel.Name = "footerPanel";
                footerPanel.Location = new Point(0, 0);
                footerPanel.TabIndex = 1;
                footerPanel.TabStop = false;

                // If a stripe image loads, the stripe is docked to the bottom and the footer image
                // sits inside it on the left at its natural size. Otherwise the footer itself is
                // docked to the bottom.
                var bitmap = string.IsNullOrEmpty(footerStripeImage) ? null : MiscUtils.GetBitmap(assembly, footerStripeImage);
                if (bitmap != null)
                {
                    footerStripePanel = new TiledBackgroundPanel(bitmap);
                    footerStripePanel.Tiled = true;
                    footerStripePanel.Name = "footerStripePanel";
                    footerStripePanel.Location = new Point(0, 0);
                    footerStripePanel.TabIndex = 1;
                    footerStripePanel.TabStop = false;
                    footerStripePanel.Dock = DockStyle.Bottom;
                    footerPanel.Dock = DockStyle.Left;
                    footerPanel.Size = footerBitmap.Size;
                    this.Controls.Add(footerStripePanel);
                    footerStripePanel.Controls.Add(footerPanel);
                }
                else
                {
                    footerPanel.Dock = DockStyle.Bottom;
                    this.Controls.Add(footerPanel);
                }
            }
            Bitmap background = null;
            if (!string.IsNullOrEmpty(backgroundImage))
            {
                background = MiscUtils.GetBitmap(assembly, backgroundImage);
            }
            // Without a background image the header bitmap fills the main panel untiled. With one,
            // the background is tiled and the header gets its own top-left panel.
            mainPanel = new TiledBackgroundPanel(background ?? headerBitmap);
            mainPanel.Name = "panel";
            mainPanel.Location = new Point(0, 0);
            mainPanel.TabIndex = 0;
            mainPanel.TabStop = false;
            mainPanel.Dock = DockStyle.Fill;
            if (background != null)
            {
                mainPanel.Tiled = true;
                headerPanel = new TiledBackgroundPanel(headerBitmap);
                headerPanel.Name = "headerPanel";
                headerPanel.Location = new Point(0, 0);
                headerPanel.TabIndex = 0;
                headerPanel.TabStop = false;
                headerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                headerPanel.Size = headerBitmap.Size;
                mainPanel.Controls.Add(headerPanel);
            }

            Controls.Add(mainPanel);
            // The logo link takes the product info's company name string as its Url and is pushed
            // to the right edge by setting Left to the main panel's width minus the link's width.
            HyperlinkLabel logoLink = AddPanelItem(0, 0, logoImage, null,
												   Shell.ProductInfo.GetString(ProductInfoString.CompanyName),
												   logoAnchor, false);
            logoLink.Left = mainPanel.Width - logoLink.Width;

            Name = "StartPageControl";
            AutoScroll = true;
            ResumeLayout(false);

            // These invisible 1-pixel controls at the origin only give the auto-scrolling area a
            // size. ApplyMinimumSize stretches them to MinWidth and MinHeight, so scroll bars
            // appear when the control is smaller than that.
            verticalSizer = new Control(this, string.Empty);
            verticalSizer.Width = 1;
            verticalSizer.TabStop = false;
            verticalSizer.Location = new Point(0, 0);
            verticalSizer.Visible = true;

            horizontalSizer = new Control(this, string.Empty);
            horizontalSizer.Height = 1;
            horizontalSizer.TabStop = false;
            horizontalSizer.Location = new Point(0, 0);
            horizontalSizer.Visible = true;

            // Starts the scroll width at 500, which matches the default MinWidth, before any
            // content is arranged.
            horizontalSizer.Width = 500;
        }

		protected override void OnDefaultStyleChanged(IVisualStyleService service)
		{
			base.OnDefaultStyleChanged(service);
			// Runs after the base handler, so a style change always ends with a white back color,
			// replacing the group-box pixel color set in BuildLayout.
			this.BackColor = Color.White;
		}

        protected override void Dispose(bool disposing)
        {
            // The count drops only on the first disposing call; a second Dispose or a finalizer
            // call leaves it unchanged.
            if (disposing && !IsDisposed && --instanceCount == 0)
            {
                // The shared static brushes are disposed along with the last instance and set to
                // null. The caption font and the bitmaps are not disposed here.
                if (backBrush != null)
                {
                    backBrush.Dispose();
                    backBrush = null;
                }
                if (captionBrush != null)
                {
                    captionBrush.Dispose();
                    captionBrush = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Throws until BuildLayout has created the main panel; AddPanelItem relies on this check.
        /// </summary>
        protected Panel GetMainPanel()
        {
            if (mainPanel == null)
            {
                throw new InvalidOperationException("The StartPageBaseControl is not initialized. Call 'Initialize before using it.'");
            }
            return mainPanel;
        }

        /// <summary>
        /// Unlike GetMainPanel, this returns null without complaint before layout is built.
        /// </summary>
        protected TiledBackgroundPanel GetMainContainer()
        {
            return mainPanel;
        }

        protected int GetHeaderHeight()
        {
            return headerHeight;
        }

        protected Panel GetFooterStripePanel()
        {
            return footerStripePanel;
        }

        /// <summary>
        /// Returns 0 when no footer image was given.
        /// </summary>
        protected int GetFooterHeight()
        {
            if (footerPanel != null)
            {
                return footerPanel.Height;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Subclasses raise these to enlarge the minimum scroll area that ApplyMinimumSize sets.
        /// </summary>
        protected virtual int MinWidth
        {
            get { return 500; }
        }

        protected virtual int MinHeight
        {
            get { return 400; }
        }

        /// <summary>
        /// Arranges the content with painting suppressed, then sizes the sizer controls so the
        /// scroll area is at least MinWidth by MinHeight.
        /// </summary>
        internal void ApplyMinimumSize()
        {
            paintEnabled = false;
            try
            {
                DoArrangeContent();
                horizontalSizer.Width = MinWidth;
                verticalSizer.Height = MinHeight;
            }
            finally
            {
                paintEnabled = true;
            }
        }

        /// <summary>
        /// Compares the shell locale's two-letter language name to "ru" without regard to case.
        /// </summary>
        protected bool IsRussianLocale()
        {
            return string.Compare(Shell.LocaleInfo.TwoLetterISOLanguageName, "ru", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Refreshes right away when force is true or the control can take focus; otherwise it only
        /// marks the refresh as pending.
        /// </summary>
        private void RefreshContent(bool force)
        {
            if (!force && !CanFocus)
            {
                fillPending = true;
                return;
            }
            fillPending = false;
            paintEnabled = false;
            try
            {
                DoFillContent();
                // ApplyMinimumSize resets paintEnabled to true in its own finally block, so
                // painting resumes as soon as arranging ends.
                ApplyMinimumSize();
            }
            finally
            {
                paintEnabled = true;
            }
        }
        /// <summary>
        /// Hooks for subclasses: fill creates the content, arrange positions it. Both run from
        /// RefreshContent in that order.
        /// </summary>
        protected virtual void DoFillContent()
        {
        }
        protected virtual void DoArrangeContent()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshContent(true);
        }

        /// <summary>
        /// Answers message 0x000F with result 1 and skips the base handler while paintEnabled is
        /// false.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x000F && !paintEnabled)
            {
                m.Result = new IntPtr(1);
                return;
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// inHeader needs headerPanel, which exists only when BuildLayout got a background image;
        /// otherwise that path throws a NullReferenceException.
        /// </summary>
        protected HyperlinkLabel AddPanelItem(int left, int top, string imageName, string hoverImageName, string url, AnchorStyles anchor, bool inHeader = false)
        {
            HyperlinkLabel item = CreateItem(left, top, imageName, hoverImageName, url, anchor);
            if (inHeader)
            {
                headerPanel.Controls.Add(item);
            }
            else
            {
                GetMainPanel().Controls.Add(item);
            }
            // Keeps the header panel behind the items in the main panel, so items added at header
            // coordinates are drawn on top of it.
            if (headerPanel != null)
            {
                headerPanel.SendToBack();
            }
            return item;
        }

        /// <summary>
        /// The normal and hover images are set only when their bitmaps load. The label's back color
        /// is Transparent so the tiled panel behind it shows through.
        /// </summary>
        protected HyperlinkLabel CreateItem(int left, int top, string imageName, string hoverImageName, string url, AnchorStyles anchor)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            HyperlinkLabel label = new HyperlinkLabel();
            Bitmap bitmap = MiscUtils.GetBitmap(assembly, imageName);
            if (bitmap != null)
            {
                label.Image = bitmap;
            }
            bitmap = MiscUtils.GetBitmap(assembly, hoverImageName);
            if (bitmap != null)
            {
                label.HoverImage = bitmap;
            }
            label.Url = url;
            label.Left = left;
            label.Top = top;
            label.Anchor = anchor;
            label.BackColor = Color.Transparent;

            return label;
        }

        /// <summary>
        /// Returns true when it fully handled the message, and the caller then skips default
        /// processing. Returns false to let the default handler run, including after the resize
        /// case has queued invalidations.
        /// </summary>
        public static bool HandleFramePaint(ContentFrame frame, ref Message m)
        {
            switch (m.Msg)
            {
                case 0x000F:
                    NativeMethods.PAINTSTRUCT psStruct;
                    Rectangle rect = Rectangle.Empty;
                    // With no update region there is nothing to validate, so the message falls
                    // through to default handling.
                    if (UnsafeNativeMethods.GetUpdateRect(frame.Handle, ref rect, 0) == 0)
                        break;

                    // BeginPaint and EndPaint with nothing drawn between them validate the update
                    // region; all the frame drawing happens in the 0x0014 case from the device
                    // context in WParam.
                    psStruct = new NativeMethods.PAINTSTRUCT();
                    UnsafeNativeMethods.BeginPaint(frame.Handle, ref psStruct);
                    UnsafeNativeMethods.EndPaint(frame.Handle, ref psStruct);
                    m.Result = new IntPtr(0);

                    return true;

                case 0x0014:

                    // Draws the eight border pieces of the frame and leaves the center alone;
                    // DrawBackground paints the center for the children. Source columns are read
                    // as 0-15 for the left border, 16-17 as the stretch sample and 18-33 for the
                    // right border; rows 0-42 are the caption, 43-44 the sample and 45-60 the
                    // bottom.
                    using (Graphics graphics = Graphics.FromHdc(m.WParam))
                    {
                        int width = frame.Width;
                        int height = frame.Height;

                        // top
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(0, 0, borderWidth, captionHeight),
                            0, 0, borderWidth, captionHeight,
                            GraphicsUnit.Pixel);
                        // For a frame 200 wide, the stretched top runs from x 16 with width 169,
                        // overlapping the right corner at x 184 by one pixel so no gap shows.
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(borderWidth, 0,
                                width - borderWidth * 2 + 1, captionHeight),
                            borderWidth, 0, stretchSampleSize, captionHeight,
                            GraphicsUnit.Pixel);
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(width - borderWidth, 0,
                                borderWidth, captionHeight),
                            borderWidth + stretchSampleSize, 0, borderWidth, captionHeight,
                            GraphicsUnit.Pixel);
                        // Draws the frame's Text as the caption in white bold Arial over the
                        // caption band.
                        graphics.DrawString(frame.Text, captionFont, captionBrush, borderWidth + captionOffset.X, captionOffset.Y);


                        // center
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(0, captionHeight,
                                borderWidth, height - captionHeight - bottomBorderHeight),
                            0, captionHeight, borderWidth, stretchSampleSize,
                            GraphicsUnit.Pixel);
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(width - borderWidth, captionHeight,
                                borderWidth, height - captionHeight - bottomBorderHeight),
                            borderWidth + stretchSampleSize, captionHeight, borderWidth, stretchSampleSize,
                            GraphicsUnit.Pixel);

                        // bottom
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(0, height - bottomBorderHeight,
                                borderWidth, bottomBorderHeight),
                            0, captionHeight + stretchSampleSize, borderWidth, bottomBorderHeight,
                            GraphicsUnit.Pixel);
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(borderWidth, height - bottomBorderHeight,
                                width - borderWidth * 2 + 1, bottomBorderHeight),
                            borderWidth, captionHeight + stretchSampleSize, stretchSampleSize, bottomBorderHeight,
                            GraphicsUnit.Pixel);
                        graphics.DrawImage(groupBoxBitmap,
                            new Rectangle(width - borderWidth, height - bottomBorderHeight,
                            borderWidth, bottomBorderHeight),
                            borderWidth + stretchSampleSize, captionHeight + stretchSampleSize, borderWidth,
                            bottomBorderHeight,
                            GraphicsUnit.Pixel);
                    }
                    m.Result = new IntPtr(1);
                    return true;

                case 0x0005:
                    int oldWidth = frame.Width;
                    int oldHeight = frame.Height;
                    // LParam packs the new width in its low 16 bits and the new height above them;
                    // for example 0x00960DC gives width 220 and height 150.
                    int newWidth = m.LParam.ToInt32() & 0xFFFF;
                    int newHeight = m.LParam.ToInt32() >> 16;
                    // Each strip covers the change in size plus the border piece that is anchored
                    // to that edge. The height strip adds the larger of caption and bottom
                    // heights, 43.
                    int deltaWidth = Math.Abs(oldWidth - newWidth) + borderWidth;
                    int deltaHeight = Math.Abs(oldHeight - newHeight) +
                        Math.Max(captionHeight, bottomBorderHeight);
                    // For example, going from 200x150 to 220x150 gives deltaWidth 36 and
                    // invalidates x 164 to 199 over the full height, so the old right border is
                    // redrawn.
                    frame.Invalidate(
                        new Rectangle(oldWidth - deltaWidth, 0, deltaWidth, oldHeight));
                    // The same resize gives deltaHeight 43 and invalidates y 107 to 149 across the
                    // first 164 columns, which covers the old bottom border.
                    frame.Invalidate(
                        new Rectangle(0, oldHeight - deltaHeight,
                            oldWidth - deltaWidth, deltaHeight));

                    // Breaks rather than returning, so the default handler still processes the
                    // resize.
                    break;
            }

            return false;
        }

        /// <summary>
        /// Hosts one recent-files view inside a group-box border. Its size follows the view plus
        /// the borders, and it passes the view's resize event on.
        /// </summary>
        internal sealed class ContentFrame : Control, BackgroundFrame
        {
            private IRecentFilesView content;

            public ContentFrame()
            {
                Size = new Size(128, 128);
            }

            public IRecentFilesView GetContent()
            {
                return content;
            }

            /// <summary>
            /// Detaches the previous view before attaching the new one, so only one view holds this
            /// frame and only one resize subscription exists. Passing null just detaches.
            /// </summary>
            public void SetContent(IRecentFilesView value)
            {
                if (content != null)
                {
                    content.Frame = null;
                    content.ContentResized -= InnerContentResized;
                }

                content = value;
                if (content != null)
                {
                    content.Frame = this;
                    Control control = (Control)content;
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    // frameInset is reset to 0 by BuildLayout, so a 300x200 view gives a 332x259
                    // frame with the view at (16, 43). The four-sided anchor then lets the view
                    // grow with the frame.
                    Size = new Size(
                        control.Width + (borderWidth - frameInset) * 2,
                        control.Height + captionHeight + bottomBorderHeight - frameInset * 2);
                    control.Location = new Point(borderWidth - frameInset, captionHeight - frameInset);
                    control.Parent = this;
                    content.ContentResized += InnerContentResized;
                }
            }

            /// <summary>
            /// Uses the same border arithmetic as SetContent, applied to the view's MinimalSize.
            /// Without a view it returns the frame's current size.
            /// </summary>
            public Size GetContentMinimumSize()
            {
                if (content != null)
                {
                    Size minimalSize = content.MinimalSize;
                    return new Size(
                        minimalSize.Width + (borderWidth - frameInset) * 2,
                        minimalSize.Height + captionHeight + bottomBorderHeight - frameInset * 2);
                }
                return Size;
            }

            public void DrawBackground(Control control, Graphics graphics, Rectangle clipRect, Point offset)
            {
                // Adds up each ancestor's location until it reaches this frame. The control must
                // be the frame or a descendant of it, or the walk reaches a null parent and
                // throws.
                for (Control current = control; current != this; current = current.Parent)
                {
                    offset.X += current.Location.X;
                    offset.Y += current.Location.Y;
                }

                // The stretched center image is placed in the control's own coordinates. For a
                // view at (16, 43) with a zero offset it starts at (0, 0), and a 332x259 frame
                // gives a 300x200 area.
                Rectangle destination = new Rectangle(-offset.X + borderWidth, -offset.Y + captionHeight, Width - borderWidth * 2, Height - captionHeight - bottomBorderHeight);

                // The background is drawn only where clipRect meets the caller's clip, so no part
                // outside the area being painted is covered; the caller's clip region is restored
                // after drawing, so later painting on the same Graphics is not limited to clipRect.
                System.Drawing.Drawing2D.GraphicsState callerState = graphics.Save();
                graphics.SetClip(clipRect, System.Drawing.Drawing2D.CombineMode.Intersect);
                graphics.DrawImage(groupBoxBitmap, destination, borderWidth, captionHeight, centerWidth, centerHeight,
                    GraphicsUnit.Pixel);
                graphics.Restore(callerState);
            }

            /// <summary>
            /// x and y are fractions of the center area. Subtracting 1e-5 keeps 1.0 inside it: with
            /// centerWidth 68, x = 1 gives column 16 + 67 = 83, and x = 0 truncates to column 16.
            /// </summary>
            public Color GetBackColor(float x, float y)
            {
                return groupBoxBitmap.GetPixel(
                    borderWidth + (int)(centerWidth * (x - 1e-5f)),
                    captionHeight + (int)(centerHeight * (y - 1e-5f)));
            }

            /// <summary>
            /// Messages that HandleFramePaint fully handled never reach the base Control.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (HandleFramePaint(this, ref m))
                {
                    return;
                }
                base.WndProc(ref m);
            }

            /// <summary>
            /// Re-raises the view's resize with the view as sender, so listeners on the frame see
            /// which content changed.
            /// </summary>
            private void InnerContentResized(object sender, EventArgs e)
            {
                if (ContentResized != null)
                {
                    ContentResized(sender, e);
                }
            }

            public event EventHandler ContentResized;
        }

        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current scroll position stops the scrollable container from jumping to
            // a child when that child gets focus.
            return AutoScrollPosition;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only a refresh deferred while the control could not take focus is run here, and it
            // is forced so it cannot be deferred again.
            if (!fillPending)
                return;
            RefreshContent(true);
        }

    }
}
