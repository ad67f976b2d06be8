/*
 * Shows recent files as owner-drawn rows, each with an image, a bold title, a trimmed path and a
 * last-modified label, and opens or activates the file whose title is clicked. Items come from the
 * document service's recent-file provider through Reload and LoadRecentFiles. A change to that
 * list reloads at once if the control can take focus; otherwise a flag is set and a one-second
 * timer reloads later. Measuring, painting and hit-testing repeat the same layout arithmetic
 * (imageIndent, an offset that centres text on the image, title above path), so a change to one
 * needs the same change in the others.
 */
namespace RecentFiles
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using Styling;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using Devart.Shell;
	internal sealed partial class RecentFilesListBox : ActionListBox, IRecentFilesView
	{
		public event EventHandler ContentResized;
		/// <summary>
		/// Passing null for both arguments makes the other constructor supply a default ListStyle
		/// and CreateItem as the factory.
		/// </summary>
		public RecentFilesListBox() : this(null, null)
		{
		}
		/// <summary>
		/// Only the height is returned as is by MinimalSize; the width is recalculated on each
		/// read.
		/// </summary>
		private Size minimalSize = new Size(1000, 300);
		private Color separatorLeftColor = Color.White;
		private Color separatorRightColor = Color.White;
		/// <summary>
		/// Pixels left of the text that are reserved for the item image.
		/// </summary>
		private int imageIndent = 56;
		public RecentFilesListBox(ListStyle innerStyle, ItemFactory nodeConstructor)
		{
			if (null == innerStyle)
				innerStyle = new ListStyle();
			Style = innerStyle;
			if (nodeConstructor == null)
				nodeConstructor = new ItemFactory(CreateItem);
			itemFactory = nodeConstructor;
			openingPaths = new List<string>();
			BorderStyle = BorderStyles.NoBorder;
			HighlighInactive = true;
			Size = new Size(250, 300);
			UseControlPaint = true;
			// Paths are trimmed with an ellipsis in the middle and titles at the end, and neither
			// wraps, so each stays on one line and row heights stay predictable.
			pathFormat = new StringFormat();
			pathFormat.Trimming = StringTrimming.EllipsisPath;
			pathFormat.FormatFlags = StringFormatFlags.NoWrap;
			titleFormat = new StringFormat();
			titleFormat.Trimming = StringTrimming.EllipsisCharacter;
			titleFormat.FormatFlags = StringFormatFlags.NoWrap;
			// Subscribing comes last because a list change calls Fill, which needs itemFactory and
			// the style.
			SubscribeToDocuments();
		}
		public Size MinimalSize
		{
			get
			{
				// Reading this property reloads the item list, because CalculateMinimalWidth calls
				// Fill.
				return new Size(CalculateMinimalWidth(), minimalSize.Height);
			}
		}
		public BackgroundFrame Frame
		{
			get { return frame; }
			set
			{
				frame = value;
				if (null != frame)
				{
					// The separator's two ends take these frame colours. ApplyStyle resets them to
					// BackColor, so the Frame must be set after Style for them to hold.
					separatorLeftColor = frame.GetBackColor(0, 1);
					separatorRightColor = frame.GetBackColor(1, 1);
				}
			}
		}
		public ListStyle Style
		{
			get
			{
				return listStyle;
			}
			set
			{
				listStyle = value;
				// ApplyStyle rebuilds the brushes and pen from the new style before the repaint.
				ApplyStyle(listStyle);
				Invalidate();
			}
		}
		public void Fill()
		{
			Reload();
			// Clearing the flag stops the timer from reloading again for a change already applied.
			refreshPending = false;
		}
		#region OVERRIDED FUNCTIONS
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			if (e.Graphics != null)
			{
				if (e.Index >= 0 && e.Index < Items.Count)
				{
					// Rows span the client width, less the vertical scroll bar when it is shown.
					int clientWidth = Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0);
					Size itemSize = MeasureItemSize(e.Index, clientWidth);
					e.ItemHeight = itemSize.Height;
					e.ItemWidth = clientWidth;
				}
			}
		}
		protected override void PaintItem(ListBoxDrawItemEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rect = e.Bounds;
			// The last row is stretched to the control's bottom, so the frame background also
			// fills the empty area below it.
			if (e.Index == Items.Count - 1)
			{
				rect.Height = Height - rect.Top;
			}
			if (null != frame)
			{
				frame.DrawBackground(this, g, rect, Point.Empty);
			}
			RecentFileItem item = Items[e.Index] as RecentFileItem;
			Image image = item.GetImage();
			// Text width excludes the scroll bar and a 10 px margin; for a 400 px row with a 17 px
			// scroll bar it is 373.
			int xtSize = rect.Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0) - 10;
			SizeF szlm = g.MeasureString(Devart.DbForge.StudioSR.LastModified + " " + item.GetLastModified(), Style.PathFont, xtSize);
			// The title gets what is left after the last-modified label and the image indent, so
			// it is trimmed before it runs into the label.
			SizeF szst = MeasureTitle(g, item.GetTitle(), xtSize - (int)szlm.Width - imageIndent);
			SizeF szpath = g.MeasureString(item.Path, Style.PathFont, xtSize, pathFormat);
			// Centres the title and path block on the image. For a 48 px image, a 16 px title and
			// a 14 px path, the offset is (48 - 30) / 2 = 9; without an image it is 5.
			int offset = image != null ? (image.Height - (int)(szst.Height + szpath.Height)) / 2 : 5;
			// The path area is at least two thirds of the image height, which pushes the separator
			// below the image.
			szpath.Height = image != null ? Math.Max(szpath.Height, image.Height * 2.0f / 3) : szpath.Height;
			RectangleF rstr = new RectangleF()
				{
					X = rect.Left + 5 + imageIndent,
					Y = rect.Top + offset,
					Width = szst.Width,
					Height = szst.Height
				};
			RectangleF rptr = new RectangleF()
				{
					X = rect.Left + 5 + imageIndent,
					Y = rect.Top + offset + szst.Height,
					Width = rect.Width,
					Height = szpath.Height
				};
			// The placeholder row shows only its two texts, with no image, selection or separator.
			if (item.IsEmpty())
			{
				g.DrawString(item.GetTitle(), Style.TitleFont, titleBrush, rstr, titleFormat);
				g.DrawString(item.Path, Style.PathFont, pathBrush, rptr, titleFormat);
				return;
			}
			bool drawSeparator = true;
			if (e.Index == SelectedIndex)
			{
				// The selection box runs from the row top to 5 px below the path. Its top part,
				// with h = height / 1.5, is filled solid, and the rest gets a vertical gradient.
				Rectangle borderSelr = new Rectangle(rect.Location, new Size(rect.Width - 1, (int)rptr.Bottom - rect.Top + 5));
				int h = (int)(borderSelr.Height / 1.5f);
				Rectangle bkgSelr = new Rectangle(borderSelr.X + 1, borderSelr.Y + h, borderSelr.Width - 1, borderSelr.Height - h);
				Rectangle bkgr = new Rectangle(borderSelr.X + 1, borderSelr.Y + 1, borderSelr.Width - 1, h);
				LinearGradientBrush bkgSelb = new LinearGradientBrush(new Point(0, bkgSelr.Top), new Point(0, bkgSelr.Top + h), listStyle.SelectionStartColor, listStyle.SelectionEndColor);
				SolidBrush bkgb = new SolidBrush(listStyle.SelectionStartColor);
				try
				{
					g.FillRectangle(bkgSelb, bkgSelr);
					g.FillRectangle(bkgb, bkgr);
					// With focus, a dotted border replaces the separator on the selected row.
					if (this.Focused)
					{
						g.DrawRectangle(focusPen, borderSelr);
						drawSeparator = false;
					}
				}
				finally
				{
					bkgSelb.Dispose();
					bkgb.Dispose();
				}
			}
			if (drawSeparator)
			{
				int y = (int)rptr.Y + 10;
				// The separator is two half-lines, each shading toward SeparatorColor at the
				// middle of the path rectangle. The brush ends overlap by 1 px around that point.
				using (LinearGradientBrush brushLeft = new LinearGradientBrush(new Point((int)rptr.X, y), new Point((int)((rptr.X + rptr.Width) / 2 + 1), y), separatorLeftColor, listStyle.SeparatorColor))
				using (LinearGradientBrush brushRight = new LinearGradientBrush(new Point((int)((rptr.X + rptr.Width) / 2 - 1), y), new Point((int)rptr.Right, y), listStyle.SeparatorColor, separatorRightColor))
				using (Pen penLeft = new Pen(brushLeft))
				using (Pen penRight = new Pen(brushRight))
				{
					// The line sits 10 px below the title and the path heights, measured from the
					// row top.
					int sy = (int)(rect.Y + szst.Height + szpath.Height + 10);
					int msx = (int)((rptr.X + rptr.Width) / 2);
					g.DrawLine(penLeft, rptr.X + 1, sy, msx, sy);
					g.DrawLine(penRight, msx, sy, (int)rptr.X + rptr.Width, sy);
				}
			}
			g.DrawImage(image, rect.X, rect.Y, image.Width, image.Height);
			g.DrawString(item.GetTitle(), listStyle.TitleFont, titleBrush, rstr, titleFormat);
			g.DrawString(item.Path, listStyle.PathFont, pathBrush, rptr, pathFormat);
			if (!string.IsNullOrEmpty(item.GetLastModified()))
			{
				// The label is right-aligned 5 px from the row's edge, level with the title.
				g.DrawString(Devart.DbForge.StudioSR.LastModified + " " + item.GetLastModified(), listStyle.PathFont, pathBrush,
					rect.Width - szlm.Width - 5, rstr.Y);
			}
		}
		/// <summary>
		/// A hit counts only on a title's text. The result is -1 for the placeholder, for x outside
		/// imageIndent to imageIndent plus the title width, or for y outside the title's vertical
		/// span.
		/// </summary>
		protected override int IndexFromPointCustom(int x, int y)
		{
			int index = base.IndexFromPoint(new Point(x, y));
			if (index >= Items.Count)
			{
				index = -1;
			}

			if (index >= 0)
			{
				RecentFileItem item = Items[index] as RecentFileItem;
				if (item.IsEmpty())
				{
					index = -1;
					return index;
				}
				using (Graphics g = CreateGraphics())
				{
					// A 65535 px limit measures the title's natural, untrimmed width.
					SizeF szst = MeasureTitle(g, item.GetTitle(), 65535);
					if ((int)szst.Width + imageIndent < x || x < imageIndent)
					{
						index = -1;
					}
					else
					{
						int oy = 0;
						// The row's top is found by adding up the measured heights of the rows
						// from TopIndex down to this one.
						for (int i = TopIndex; i < index; ++i)
						{
							oy += MeasureItemSize(i, Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0)).Height;
						}
						int xtSize = Bounds.Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0) - 10;
						SizeF szpath = g.MeasureString(item.Path, listStyle.PathFont, xtSize, pathFormat);
						int offset = item.GetImage() != null ? (item.GetImage().Height - (int)(szst.Height + szpath.Height)) / 2 : 5;
						oy += offset;
						if (y < oy || y > oy + (int)szst.Height)
							index = -1;
					}
				}
			}

			return index;
		}
		protected override void OnItemClicked(int index)
		{
			if (index >= 0)
			{
				if (Items.Count > 0)
				{
					RecentFileItem item = Items[index] as RecentFileItem;
					if (item.IsEmpty())
					{
						return;
					}
					IDocument doc = ServiceManager.Documents.FindDocument(item.Path);
					// A file that is not open, or is open with changes, goes through the existence
					// check and OpenEditor. An open, unmodified document only has its window
					// activated.
					if (null == doc || doc.Modified)
					{
						if (!System.IO.File.Exists(item.Path))
						{
							ServiceManager.Messages.ShowError(null, Devart.DbForge.SR.InvalidRecentFile, item.Path);
							// A missing file is dropped from the list, and the placeholder is put
							// back if no rows remain.
							Items.RemoveAt(index);
							if (Items.Count == 0)
							{
								Items.Add(new RecentFileItem(Devart.DbForge.StudioSR.RecentFilesControl_NoRecentFiles,
									Devart.DbForge.StudioSR.RecentFilesControl_NoRecentFilesDescription));
							}
							return;
						}
						ServiceManager.Wait.Start();
						try
						{
							{
								// WindowCreated is hooked when the first path starts opening and
								// unhooked when the last one leaves openingPaths.
								if (openingPaths.Count == 0)
									ServiceManager.Windows.WindowCreated += OnWindowCreated;
								openingPaths.Add(item.Path);
							}
							ServiceManager.UIShell.OpenEditor(item.Path);
						}
						catch
						{
							// An open that fails leaves nothing pending.
							openingPaths.Remove(item.Path);
							if (openingPaths.Count == 0)
								ServiceManager.Windows.WindowCreated -= OnWindowCreated;
							// The pending path is removed before the exception is rethrown;
							// finally still stops the wait indicator.
							throw;
						}
						finally
						{
							ServiceManager.Wait.Stop();
						}
					}
					else if (null != doc.Window && !openingPaths.Contains(doc.Moniker))
					{
						doc.Window.Activate();
					}
				}
			}
		}
		#endregion

		#region PRIVATE FUNCTIONS
		private void ApplyStyle(ListStyle style)
		{
			// The brushes and pen of an earlier style are released before they are replaced.
			titleBrush?.Dispose();
			pathBrush?.Dispose();
			focusPen?.Dispose();
			titleBrush = new SolidBrush(style.TitleColor);
			pathBrush = new SolidBrush(style.PathColor);
			focusPen = new Pen(Style.FocusColor);
			focusPen.DashStyle = DashStyle.Dot;
			// These colours apply only until the Frame setter replaces them.
			separatorLeftColor = separatorRightColor = BackColor;
		}

		private void OnWindowCreated(IWindow win)
		{
			IDocumentWindow docWin = win as IDocumentWindow;
			// The moniker is matched against the path strings added in OnItemClicked. Once nothing
			// is pending, the handler detaches.
			if (null != docWin && openingPaths.Contains(docWin.Document.Moniker))
			{
				openingPaths.Remove(docWin.Document.Moniker);
				if (openingPaths.Count == 0)
					ServiceManager.Windows.WindowCreated -= OnWindowCreated;
			}
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Dragging with the left button repaints, so the selection highlight follows the
			// mouse.
			if (MouseButtons.Left == e.Button && Items.Count > 0)
			{
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			// A double-click away from any title opens the selected row. OnItemClicked ignores -1,
			// so nothing opens when no row is selected.
			if (IndexFromPointCustom(e.X, e.Y) == -1)
				OnItemClicked(this.SelectedIndex);
			base.OnMouseDoubleClick(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Invalidate();
			base.OnMouseDown(e);
		}

		private SizeF MeasureTitle(Graphics g, string value, int width)
		{
			return g.MeasureString(value, listStyle.TitleFont, width, titleFormat);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				titleFormat.Dispose();
				pathFormat.Dispose();
				titleBrush.Dispose();
				pathBrush.Dispose();
				focusPen.Dispose();
				// The provider is looked up only if the document service is loaded, as in
				// SubscribeToDocuments, so disposing never forces that service to be created.
				IRecentFileProvider provider = ServiceManager.IsServiceLoaded(typeof(IDocumentService)) ? ServiceManager.Documents as IRecentFileProvider : null;
				if(provider != null)
				{
					provider.ListChanged -= OnRecentListChanged;
				}
				// The handler is attached only while paths are pending, so it is detached only in
				// that case.
				if (openingPaths.Count > 0)
					ServiceManager.Windows.WindowCreated -= OnWindowCreated;
				if(refreshTimer != null)
				{
					refreshTimer.Dispose();
					refreshTimer = null;
				}
				foreach (var item in Items)
				{
					((RecentFileItem)item).Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private Size MeasureItemSize(int index, int width)
		{
			Size sz = new Size();
			RecentFileItem item = Items[index] as RecentFileItem;
			using (Graphics g = CreateGraphics())
			{
				SizeF szst = MeasureTitle(g, item.GetTitle(), width - imageIndent);
				SizeF szpath = g.MeasureString(item.GetDisplayPath(), listStyle.PathFont, width - imageIndent, pathFormat);
				int h = (int)(szst.Height + szpath.Height);
				if (item.IsEmpty())
				{
					// The placeholder gets 10 px padding. Real rows are at least the image height
					// plus 10 px padding and 10 px for the separator: a 16 px title, a 14 px path
					// and a 48 px image give 68.
					sz.Height = h + 10;
				}
				else
				{
					h = Math.Max(h, item.GetImage().Height);
					sz.Height = h + 10 + 10;
				}
				sz.Width = (int)Math.Max(szst.Width, szpath.Width) + 10;
			}
			return sz;
		}

		/// <summary>
		/// Reloads the items, then takes the widest of each row's last-modified label plus the
		/// scroll thumb width, with a floor of 3 × imageIndent + 10 + thumb width (178 + thumb for
		/// an indent of 56). The result is stored in minimalSize with MinimumSize.Height.
		/// </summary>
		private int CalculateMinimalWidth()
		{
			Fill();
			Graphics g = Graphics.FromHwnd(Handle);
			int mw = 0;
			foreach (var parItem in Items)
			{
				RecentFileItem item = (RecentFileItem)parItem;
				SizeF sz = g.MeasureString(Devart.DbForge.StudioSR.LastModified + "  " + item.GetLastModifiedText(), listStyle.PathFont, Width);
				minimalSize = new Size(Math.Max((int)(sz.Width + SystemInformation.HorizontalScrollBarThumbWidth),
					imageIndent * 2 + imageIndent + 10 + SystemInformation.HorizontalScrollBarThumbWidth),
					MinimumSize.Height);
				if (mw < minimalSize.Width)
					mw = minimalSize.Width;
			}
			g.Dispose();
			minimalSize = new Size(mw, MinimumSize.Height);
			return minimalSize.Width;
		}

		/// <summary>
		/// Only paths that still exist become rows, and the factory can skip one by returning null.
		/// The placeholder row is added when nothing remains.
		/// </summary>
		private void LoadRecentFiles()
		{
			IRecentFileProvider provider = ServiceManager.Documents as IRecentFileProvider;

			foreach (string path in provider.RecentFiles)
			{
				if (System.IO.File.Exists(path))
				{
					RecentFileItem node = itemFactory(path);
					if (node != null)
					{
						Items.Add(node);
					}
				}
			}
			if (Items.Count == 0)
			{
				Items.Add(new RecentFileItem(Devart.DbForge.StudioSR.RecentFilesControl_NoRecentFiles,
					Devart.DbForge.StudioSR.RecentFilesControl_NoRecentFilesDescription));
			}
		}

		private void Reload()
		{
			// Old items are disposed before they are removed from the list.
			foreach (var item in Items)
				((RecentFileItem)item).Dispose();
			Items.Clear();
			LoadRecentFiles();
		}

		private void SubscribeToDocuments()
		{
			// If the document service does not exist yet, subscription waits for ServiceCreated,
			// which calls this method again and then detaches.
			if (ServiceManager.IsServiceLoaded(typeof(IDocumentService)))
			{
				(ServiceManager.Documents as IRecentFileProvider).ListChanged += OnRecentListChanged;
				refreshTimer = new Timer();
				// Every second, the timer applies a reload that was put off while the control
				// could not take focus.
				refreshTimer.Interval = 1000;
				refreshTimer.Tick += OnRefreshTimerTick;
				refreshTimer.Start();
			}
			else
			{
				ServiceManager.ServiceCreated += OnServiceCreated;
			}
		}

		private void OnServiceCreated(Guid type, object svc)
		{
			if (type == typeof(IDocumentService).GUID)
			{
				SubscribeToDocuments();
				ServiceManager.ServiceCreated -= OnServiceCreated;
			}
		}

		private void OnRecentListChanged(object sender, EventArgs e)
		{
			if (CanFocus)
				Fill();
			else
				refreshPending = true;
		}

		private void OnRefreshTimerTick(object sender, EventArgs e)
		{
			if (CanFocus && refreshPending)
				Fill();
		}
		#endregion
		private ListStyle listStyle;
		private BackgroundFrame frame;

		private SolidBrush titleBrush;
		private SolidBrush pathBrush;
		private Pen focusPen;
		private StringFormat titleFormat;
		private StringFormat pathFormat;
		/// <summary>
		/// Paths sent to OpenEditor whose document windows have not yet been created.
		/// </summary>
		IList<string> openingPaths;

		private Timer refreshTimer;
		/// <summary>
		/// Set when the recent list changed while the control could not take focus.
		/// </summary>
		private bool refreshPending;
		private ItemFactory itemFactory;
	}
}
