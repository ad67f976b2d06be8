using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace ImageControls;

internal class ImagePanel : XtraScrollableControl
{
	public event EventHandler<ImageSizeChangedArgs> ImageSizeChanged;

	public ImagePanel()
	{
		DoubleBuffered = true;
		BackgroundImageLayout = ImageLayout.None;
		base.Size = new Size(32, 32);
	}

	public Image ReadImage()
	{
		return base.BackgroundImage;
	}

	public void ApplyImage(Image e)
	{
		// Capture the old size first so the event can report whether fitting to the new image
		// changed it.
		int width = base.Width;
		int height = base.Height;
		base.BackgroundImage = e;
		// A null image clears the picture but keeps the current size, so the event then reports
		// Unchanged.
		if (e != null)
		{
			base.Width = e.Width;
			base.Height = e.Height;
		}
		OnImageSizeChanged((height != base.Height || width != base.Width) ? ImageSizeState.Changed : ImageSizeState.Unchanged);
	}

	private void OnImageSizeChanged(ImageSizeState e)
	{
		// No listeners means no event is raised.
		if (this.ImageSizeChanged != null)
		{
			this.ImageSizeChanged(this, new ImageSizeChangedArgs(e));
		}
	}
}
