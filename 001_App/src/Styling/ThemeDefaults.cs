/*
 * Sets default text colors (black and mid-gray) and UI fonts as public, writable fields on a
 * ListStyle subclass.
 */
using System.Drawing;
using Devart.Shell;

namespace Styling;

internal sealed class ThemeDefaults : ListStyle
{
	public Color TextColor = Color.FromArgb(0, 0, 0);

	public Color MutedTextColor = Color.FromArgb(88, 88, 88);

	public Font UiFont = VisualStyleConstants.FontUI;

	public Font UiBoldFont = VisualStyleConstants.FontUIBold;
}
