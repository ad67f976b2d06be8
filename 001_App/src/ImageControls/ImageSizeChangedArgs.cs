using System;

namespace ImageControls;

/// <summary>
/// Carries whether ApplyImage changed the panel's size.
/// </summary>
internal class ImageSizeChangedArgs : EventArgs
{
	private ImageSizeState state;

	public ImageSizeChangedArgs(ImageSizeState e)
	{
		state = e;
	}

	public ImageSizeState Properties
	{
		get
		{
			return state;
		}
	}
}
