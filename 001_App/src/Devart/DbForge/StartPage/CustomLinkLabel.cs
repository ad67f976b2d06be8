using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Devart.DbForge.StartPage {
  /// <summary>
  /// Represents a label control that can display hyperlinks. 
  /// </summary>
  public class CustomLinkLabel : CustomLabel {
    #region Fields
    private Color linkColor;
    private Color focusedLinkColor;
    private Color pressedLinkColor;
    private bool pressed;
    #endregion Fields

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomLinkLabel"/> class.
    /// </summary>
    public CustomLinkLabel() {
      // Only LinkColor gets a default; the focused and pressed colours stay empty until set.
      this.LinkColor = Color.FromArgb(82, 127, 189);
    }

    #region Style Properties

    /// <summary>
    /// Gets or sets the color that will be used to display unvisited links.
    /// </summary>
    public Color LinkColor {
      get { return linkColor; }
      set { linkColor = value; }
    }

    /// <summary>
    /// Gets or sets the color that will be used to display a focused link.
    /// </summary>
    public Color FocusedLinkColor {
      get { return focusedLinkColor; }
      set { focusedLinkColor = value; }
    }


    /// <summary>
    /// Gets or sets the color that will be used to display a pressed link.
    /// </summary>
    public Color PressedLinkColor {
      get { return pressedLinkColor; }
      set { pressedLinkColor = value; }
    }

    #endregion Style Properties

    /// <summary>
    /// The pressed colour while the mouse is down, the focused colour while focused, else the link
    /// colour; an empty focused or pressed colour falls back to the next one.
    /// </summary>
    protected override Color GetTextColor() {
      if (pressed && !pressedLinkColor.IsEmpty)
        return pressedLinkColor;
      if (Focused && !focusedLinkColor.IsEmpty)
        return focusedLinkColor;
      return linkColor;
    }

    protected override void OnGotFocus(EventArgs e) {
      base.OnGotFocus(e);
      Invalidate();
    }

    protected override void OnLostFocus(EventArgs e) {
      base.OnLostFocus(e);
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      pressed = true;
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      base.OnMouseUp(e);
      pressed = false;
      Invalidate();
      // Fires on every mouse-up over the control, for any button and even if the press started
      // elsewhere.
      if (LinkClicked != null)
        LinkClicked(this, EventArgs.Empty);
    }

    /// <summary>Occurs when a <see cref="CustomLinkLabel">CustomLinkLabel</see> is clicked.</summary>
    public event EventHandler LinkClicked;
  }
}
