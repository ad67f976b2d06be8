/*
 * A WinForms panel that stacks an optional header image, a centered title label and an inner panel
 * of command items, and paints a decoration image at its right edge. AddItem looks up a command
 * through the service manager, builds an item with the panel's current item font and colors, and
 * adds it to both the inner panel and a private list. Color setters update items already added,
 * while the font and border setters affect only later items. UpdateLayout runs on title change and
 * resize to place the parts and recompute the content height that OnPaint uses. LayoutItems must
 * be called after adding items to order and stack them.
 */
using System;
using DevExpress.XtraEditors;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ImageControls;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace App.Menus
{
	internal class MenuGroupPanel : Panel
	{
		private ImagePanel headerImage;
		private Label titleLabel;
		private ImagePanel itemsPanel;
		private Color itemBackColor;
		private Color itemForeColor;
		private Color? itemSelectedColor;

		private List<CommandItem> items;
		private int maxItemWidth;
		private int itemIndent;
		private Image decorationImage;
		private int itemSpacing;
		private Font itemFont;
		private Color? itemBorderColor;
        private int contentHeight;
        private int trailingMargin;

		public MenuGroupPanel(Image image, Image decoration, int fontSize)
		{
			DoubleBuffered = true;
			SuspendLayout();

			headerImage = new ImagePanel();
			Controls.Add(headerImage);

			titleLabel = new Label();
			titleLabel.BackColor = Color.Transparent;
			titleLabel.TextAlign = ContentAlignment.MiddleCenter;
			// This sets the panel's own ForeColor, not the label's; the label inherits this
			// ambient color until SetTitleColor gives it its own.
			ForeColor = Color.FromArgb(193, 39, 45);

			WinUtils.FixFPU();
			// Font is ambient too, so the title label takes this size unless SetTitleFont
			// overrides it.
			Font = new Font("Tahoma", fontSize, FontStyle.Regular);

			Controls.Add(titleLabel);
			
			itemsPanel = new ImagePanel();
			itemsPanel.Left = 0;
			Controls.Add(itemsPanel);

			items = new List<CommandItem>();

			decorationImage = decoration;

			// With a null image the header height drops to zero, so the title starts at the top of
			// the panel.
			SetImage(image);
			
			WinUtils.FixFPU();
			
			// The item list is still empty here, so these calls only record the defaults that
			// AddItem copies onto each new item.
			SetItemFont(new Font("Tahoma", 10f, FontStyle.Regular));
			SetItemBackColor(CommandItem.DefaultItemBackColor);
			SetItemForeColor(CommandItem.DefaultItemForeColor);

			ResumeLayout(false);
			PerformLayout();
		}

		public bool GetScrollEnabled()
		{
			return itemsPanel.AutoScroll;
		}

		public void SetScrollEnabled(bool enabled)
		{
			itemsPanel.AutoScroll = enabled;
		}

		public Color GetTitleColor()
		{
			return titleLabel.ForeColor;
		}

		public void SetTitleColor(Color color)
		{
			titleLabel.ForeColor = color;
		}

		public Font GetTitleFont()
		{
			return titleLabel.Font;
		}

		public void SetTitleFont(Font font)
		{
			titleLabel.Font = font;
		}
		
		public int GetItemSpacing()
		{
			return itemSpacing;
		}

		public void SetItemSpacing(int spacing)
		{
			itemSpacing = spacing;
		}

		public int GetItemIndent()
		{
			return itemIndent;
		}

		public void SetItemIndent(int indent)
		{
			if (itemIndent != indent)
			{
				itemIndent = indent;
				// LayoutItems places items at exactly this indent, but UpdateLayout later moves
				// them to at least 5 pixels. For example, an indent of 0 is overridden to 5 on the
				// next resize.
				LayoutItems();
			}
		}

		public Font GetItemFont()
		{
			return itemFont;
		}

		public void SetItemFont(Font font)
		{
			itemFont = font;
		}

		public Color GetItemBackColor()
		{
			return itemBackColor;
		}

		public void SetItemBackColor(Color color)
		{
			if (itemBackColor != color)
			{
				itemBackColor = color;
				foreach (CommandItem item in items)
				{
					item.SetBackColor(color);
				}
			}
		}

		public Color GetItemForeColor()
		{
			return itemForeColor;
		}

		public void SetItemForeColor(Color color)
		{
			if (itemForeColor != color)
			{
				itemForeColor = color;
				foreach (CommandItem item in items)
				{
					item.SetForeColor(color);
				}
			}
		}

		public Color? GetItemSelectedColor()
		{
			return itemSelectedColor;
		}

		/// <summary>
		/// Clearing the value to null is only stored; existing items keep the selected color they
		/// last received because the loop pushes non-null values only.
		/// </summary>
		public void SetItemSelectedColor(Color? value)
		{
			if (itemSelectedColor != value)
			{
				itemSelectedColor = value;
				foreach (CommandItem item in items)
				{
					if (itemSelectedColor.HasValue)
					{
						item.SetSelectedColor(itemSelectedColor.Value);
					}
				}
			}
		}

		public Color? GetItemBorderColor()
		{
			return itemBorderColor;
		}

		public void SetItemBorderColor(Color? value)
		{
			itemBorderColor = value;
		}

		public int GetContentHeight()
		{
			return contentHeight;
		}

		public void SetContentHeight(int height)
		{
			contentHeight = height;
		}

		public int GetTrailingMargin()
		{
			return trailingMargin;
		}

		public void SetTrailingMargin(int margin)
		{
			trailingMargin = margin;
		}

		public string GetTitle()
		{
			return titleLabel.Text;
		}

		public void SetTitle(string title)
		{
			titleLabel.Text = title;
			UpdateLayout();
		}

		public CommandItem AddItem(string category, string commandName, string text, int order, Image image, Image hoverImage)
		{
			return AddItem(category, commandName, text, order, image, hoverImage, null, null, -1, false);
		}
		
		public CommandItem AddItem(string category, string commandName, string text, int order, Image image, Image hoverImage, IRecentFileProvider recentFileProvider, string recentFile, int recentIndex, bool option)
		{
			ICommand command = ServiceManager.Commands.FindCommand(category, commandName);
			// Returns null when no command matches category and name, and then nothing is added,
			// so callers must check the result.
			if (command == null)
			{
				return null;
			}
			CommandItem item = new CommandItem(command, text, order, image, hoverImage);
			item.SetRecentFile(recentFileProvider, recentFile, recentIndex, option);
			item.SetFont(GetItemFont());
			item.SetBackColor(GetItemBackColor());
			item.SetForeColor(GetItemForeColor());
			if (GetItemSelectedColor().HasValue)
			{
				item.SetSelectedColor(GetItemSelectedColor().Value);
			}
			if (GetItemBorderColor().HasValue)
			{
				item.SetBorderColor(GetItemBorderColor());
			}
			// The new item is not positioned here; it stays at its default location until
			// LayoutItems runs.
			itemsPanel.Controls.Add(item);
			items.Add(item);
			return item;
		}

		public void ClearItems()
		{
			// Controls.Clear removes the items without disposing them, so they are disposed here.
			foreach (CommandItem item in items)
				item.Dispose();
			itemsPanel.Controls.Clear();
			items.Clear();
		}

		public void LayoutItems()
		{
			// List.Sort is not stable, so items with equal order values may swap places between
			// calls.
			items.Sort((x, y) => x.GetOrder().CompareTo(y.GetOrder()));
			int top = 0;
			maxItemWidth = 0;
			for (int i = 0; i < items.Count; i++)
			{
				CommandItem item = items[i];
				item.Location = new Point(GetItemIndent(), top);
				// Items with height 20 and spacing 4 land at tops 0, 24 and 48.
				top += item.Height + GetItemSpacing();
				maxItemWidth = Math.Max(maxItemWidth, item.Width);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (decorationImage != null)
			{
				int width = decorationImage.Width;
				// This centers the decoration vertically within the content height. For example,
				// content height 100 and image height 40 give a top of 30. An image taller than
				// the content is pinned to 0.
				int top = (GetContentHeight() - decorationImage.Height) / 2;
				if (top < 0)
				{
					top = 0;
				}
				e.Graphics.DrawImage(decorationImage, new Point(ClientRectangle.Width - width, top));
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			// The inner panel is a separate control, so it is recolored here to match the outer
			// panel.
			itemsPanel.BackColor = BackColor;
		}

		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			UpdateLayout();
		}

		private void SetImage(Image image)
		{
			headerImage.ApplyImage(image);
			if (image == null)
			{
				headerImage.Height = 0;
			}
			UpdateLayout();
		}

		private void UpdateLayout()
		{
			// For example, a width of 200 and a header 120 wide give a left edge of 40.
			headerImage.Left = (Width - headerImage.Width) / 2;
			titleLabel.Location = new Point(0, headerImage.Bottom);
			titleLabel.Width = Width;
			itemsPanel.Top = titleLabel.Bottom + GetItemSpacing();
			// Both the width and the height leave a 2-pixel inset at the right and bottom.
			itemsPanel.Width = Width - 2;
			itemsPanel.Height = Height - itemsPanel.Top - 2;
			int itemsHeight = 0;
			foreach (CommandItem item in items)
			{
				item.Left = Math.Max(5, GetItemIndent());
				item.UpdateSize();
				// The sum adds item heights only, without the spacing that LayoutItems inserts
				// between items.
				itemsHeight += item.Height;
			}
			// For example, a title bottom of 60, spacing 4 and three items 20 high give 60 + 4 +
			// 60 + 5 = 129.
			SetContentHeight(titleLabel.Bottom + GetItemSpacing() + itemsHeight + 5);
		}
	}
}
