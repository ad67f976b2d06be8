using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// An image label: it shows its Image and takes the image's size, as ImagePanel does, and may have a
/// transparent background.
/// </summary>
internal class TextLabelBase : ImageControls.ImagePanel
{
	public TextLabelBase()
	{
		SetStyle(ControlStyles.SupportsTransparentBackColor, true);
	}

	public Image Image
	{
		get { return ReadImage(); }
		set { ApplyImage(value); }
	}
}
