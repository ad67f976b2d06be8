/*
 * Carries an ImageSizeState through ImageSizeChanged; the state is fixed at construction and only
 * readable.
 */
using System;

namespace ImageControls;

internal class ImageSizeChangedArgs : EventArgs
{
	private ImageSizeState state;

	public ImageSizeChangedArgs(ImageSizeState state)
	{
		this.state = state;
	}

	public ImageSizeState State
	{
		get
		{
			return state;
		}
	}
}
