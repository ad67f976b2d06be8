namespace ImageControls;

/// <summary>
/// Whether fitting a panel to a new image changed its width or height.
/// </summary>
internal enum ImageSizeState
{
	Unchanged,
	Changed
}
