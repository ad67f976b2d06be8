/*
 * Shows one image as the panel's background, drawn once at the top-left, and when Tiled is set
 * fills a strip one image high with repeats of it. The brush is built on the first tiled paint
 * that needs it and kept until disposal.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Controls
{
	sealed class TiledBackgroundPanel: Panel
	{
		public TiledBackgroundPanel(Image image)
		{
			this.DoubleBuffered = true;
			this.BackgroundImage = image;
			this.BackgroundImageLayout = ImageLayout.None;
			this.Height = image.Height;
		}

		TextureBrush textureBrush;

		protected override void Dispose(bool disposing)
		{
			if (this.textureBrush != null)
				this.textureBrush.Dispose();
			base.Dispose(disposing);
		}

		bool tiled;
		public bool Tiled
		{
			get
			{
				return this.tiled;
			}
			set
			{
				this.tiled = value;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (this.Tiled && this.BackgroundImage != null)
			{
				// Tiling is skipped unless the panel is wider than the image.
				if (this.Width - this.BackgroundImage.Width > 0)
				{
					if (this.textureBrush == null)
						this.textureBrush = new TextureBrush(this.BackgroundImage);
					e.Graphics.FillRectangle(this.textureBrush, new Rectangle(0, 0, this.Width, this.BackgroundImage.Height));
				}
			}
		}
	}
}
