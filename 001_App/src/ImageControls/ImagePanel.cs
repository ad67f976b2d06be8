/*
 * Shows an image as the unstretched background of a double-buffered scrollable panel and sizes the
 * panel to the image's pixels. Every ApplyImage call raises ImageSizeChanged, reporting whether
 * width or height changed.
 */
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
		Size = new Size(32, 32);
	}

	public Image ReadImage()
	{
		return BackgroundImage;
	}

	public void ApplyImage(Image image)
	{
		int width = Width;
		int height = Height;
		BackgroundImage = image;
		if (image != null)
		{
			Width = image.Width;
			Height = image.Height;
		}
		// A null image keeps the old size, so it reports Unchanged.
		OnImageSizeChanged((height != Height || width != Width) ? ImageSizeState.Changed : ImageSizeState.Unchanged);
	}

	private void OnImageSizeChanged(ImageSizeState state)
	{
		if (ImageSizeChanged != null)
		{
			ImageSizeChanged(this, new ImageSizeChangedArgs(state));
		}
	}
}
