/*
 * Holds the colours, fonts and corner radius used to draw the recent-files list. All fields are
 * public and can be changed; a new instance starts with these defaults.
 */
namespace Styling {
using System.Drawing;
using Devart.Shell;
internal class ListStyle {

    public Color TitleColor = Color.FromArgb(104, 137, 163);
    public Color PathColor = Color.FromArgb(0, 0, 0); //000000
    public Font TitleFont = VisualStyleConstants.FontUIBold;
	public Font PathFont = VisualStyleConstants.FontUI;
    public Color SelectionStartColor = Color.FromArgb(238, 242, 251);
    public Color SelectionEndColor = Color.FromArgb(187, 212, 245); //BBD4F5
    public Color FocusColor = Color.FromArgb(156, 178, 195); //9CB2C3
    public float CornerRadius = 4;
    public Color SeparatorColor = Color.FromArgb(156, 178, 195); //9CB2C3

    public ListStyle() { }
}}
