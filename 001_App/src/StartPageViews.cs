using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A part of the start page shown inside a frame that paints its background.
/// </summary>
internal interface IRecentFilesView
{
	BackgroundFrame Frame { get; set; }
	event EventHandler ContentResized;
	Size MinimalSize { get; }
	/// <summary>
	/// Loads the part's content.
	/// </summary>
	void Fill();
}

/// <summary>
/// The frame around a start-page part: it paints the background behind the part's controls.
/// </summary>
internal interface BackgroundFrame
{
	/// <summary>
	/// Paints the frame's background behind a control inside it; offset is added to the control's
	/// position within the frame.
	/// </summary>
	void DrawBackground(Control control, Graphics graphics, Rectangle clipRect, Point offset);
	/// <summary>
	/// The background colour at a point given as fractions of the inner area.
	/// </summary>
	Color GetBackColor(float x, float y);
}

/// <summary>
/// A documentation topic: its name, description and address.
/// </summary>
internal sealed class HelpTopic
{
	public HelpTopic(string name, string description, string url, int imageId)
	{
		Name = name;
		Description = description;
		Url = url;
		ImageId = imageId;
	}

	public string Name { get; private set; }
	public string Description { get; private set; }
	public string Url { get; private set; }
	public int ImageId { get; private set; }
}
