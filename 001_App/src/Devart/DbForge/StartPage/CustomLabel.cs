using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Devart.Common;
using Devart.Shell;

namespace Devart.DbForge.StartPage {
  /// <summary>
  /// Represents a custom <see cref="Label">label</see> that has an associated image.
  /// </summary>
  public class CustomLabel : Control {
    #region Fields
    /// <summary>
    /// Handled in WndProc so painting goes through OnPaint with the update rectangle as the clip.
    /// </summary>
    private const int WM_PAINT = 0x000F;
    /// <summary>
    /// Swallowed in WndProc; the background is filled with BackColor only when no PaintBackground
    /// handler is attached.
    /// </summary>
    private const int WM_ERASEBKGND = 0x0014;

    private Image icon;
    private bool autoSize = false;

    private int imageId = -1;
    #endregion Fields

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomLabel"/> class.
    /// </summary>
    public CustomLabel() {
      // Set before the font, so the font setter below already resizes the control to fit.
      AutoSize = true;
      Devart.Shell.Common.Utils.WinUtils.FixFPU();
      // A fixed pixel size keeps text metrics independent of the system DPI setting.
      this.Font = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
      TabStop = false;
    }

    #region Style Properties

    /// <summary>
    /// Gets or sets the image to be displayed on a <see cref="CustomLabel"/>.
    /// </summary>
    /// <value>The image to be displayed on a <see cref="CustomLabel"/>.</value>
    public int ImageId {
      get { return this.imageId; }
      set {
        this.imageId = value;
        // The icon is looked up once here and cached for sizing; OnPaint looks it up again by id.
        this.icon = ServiceManager.Images.GetImage(imageId);
        this.UpdateSize();
      }
    }

    /// <summary>
    /// Gets an image property that may be needed for a custom <see cref="CustomLinkLabel"></see>.
    /// </summary>
    public Image Icon {
      get { return icon; }
    }

    /// <value>
    /// Gets or sets a value indicating whether a control should be automatically resized to fit its contents.
    /// </value>
    /// <remarks>
    /// If the <b>AutoSize</b> property is set to <b>true</b>, controls are resized to fit their contents.
    /// If <b>AutoSize</b> is <b>false</b>, controls retain their size set by the <b>Size</b> property.
    /// </remarks>
    public override bool AutoSize {
      get { return autoSize; }
      set {
        autoSize = value;
        if (autoSize) UpdateSize();
      }
    }

    /// <summary>
    /// Gets or sets the text associated to the <see cref="CustomLabel">CustomLabel</see>.
    /// </summary>
    public override string Text {
      get {
        return base.Text;
      }
      set {
        base.Text = value;
        UpdateSize();
      }
    }

    public override Font Font {
      get {
        return base.Font;
      }
      set {
        base.Font = value;
        UpdateSize();
      }
    }

    #endregion Style Properties

    #region Utils

    /// <summary>
    /// Calculates the size of the <see cref="CustomLabel"/> so that the text fit the control.
    /// </summary>
    /// <remarks>
    /// When you change the control's Text or Font properties, you should call CalculateSize to update the control's
    /// size and text alignment.
    /// </remarks>
    /// <returns>A <see cref="Size"/> structure that represents the control's size.</returns>
    protected Size CalculateSize() {
      // Reading Handle creates the window handle if it does not exist yet, so sizing works before
      // the control is shown.
      Graphics g = Graphics.FromHwnd(Handle);
      Size res = this.GetTextExt(g);
      g.Dispose();
      if (icon != null) {
        // The 4 pixels match the gap OnPaint leaves between the icon and the text; e.g. a 16-pixel
        // icon and 60-pixel text give a width of 80.
        res.Width += icon.Width + 4;
        if (icon.Height > res.Height) res.Height = icon.Height;
      }
      return res;
    }

    /// <summary>
    /// Calculates the size of the label text.
    /// </summary>
    /// <param name="g">Graphics interface reference.</param>
    /// <returns><see cref="Size"/> of the label text</returns>
    protected Size GetTextExt(Graphics g) {
      // int.MaxValue as the layout width keeps the text on one line, so only explicit line breaks
      // add height.
      SizeF sz = g.MeasureString(this.Text, this.Font, int.MaxValue);
      return new Size((int) sz.Width, (int) sz.Height);
    }

    /// <summary>
    /// Gets the color of the text drawn in the control.
    /// </summary>
    protected virtual Color GetTextColor() {
      return this.ForeColor;
    }

    private void UpdateSize() {
      // Setting Size raises OnSizeChanged, which calls back here; the second pass sets the same
      // size, so the recursion stops.
      if (AutoSize) Size = CalculateSize();
    }

    #endregion Utils

    ///<summary>
    ///Invokes when the size of the <see cref="CustomLabel">CustomLabel</see> is changed.
    ///</summary>
    ///<param name="e">An EventArgs that contains the event data.</param>
    protected override void OnSizeChanged(EventArgs e) {
      base.OnSizeChanged(e);
      // Re-applies the computed size, so with AutoSize on, an outside resize is undone.
      UpdateSize();
    }

    protected override void OnPaint(PaintEventArgs e) {
      if (PaintBackground != null)
        PaintBackground(this, e);

      int dx = 0;
      if (imageId >= 0) {
        Image icn = ServiceManager.Images.GetImage(imageId);
        if (icn != null) {
          e.Graphics.DrawImage(
            icn,
            0,
            (this.Height - icn.Height) / 2,
            icn.Width,
            icn.Height
          );
          // Must stay equal to the 4-pixel gap added in CalculateSize, or the text is cut off at
          // the right.
          dx = icn.Width + 4;
        }
      }

      Size sz = this.GetTextExt(e.Graphics);
      using (SolidBrush brush = new SolidBrush(this.GetTextColor()))
        e.Graphics.DrawString(Text, this.Font, brush, dx, (this.Height - sz.Height) / 2);
    }

    protected override void WndProc(ref Message m) {
      if (m.Msg == WM_PAINT) {
        Rectangle updateRect = Rectangle.Empty;
        // A zero result means nothing needs repainting; the message then falls through to the base
        // handler.
        if (UnsafeNativeMethods.GetUpdateRect(Handle, ref updateRect, 0) != 0) {
          NativeMethods.PAINTSTRUCT ps = new NativeMethods.PAINTSTRUCT();
          IntPtr hdc = UnsafeNativeMethods.BeginPaint(Handle, ref ps);
          if (hdc != IntPtr.Zero) {
            // An empty update rectangle is widened to the whole client area so OnPaint still draws
            // everything.
            if (updateRect.Size == Size.Empty)
              updateRect = new Rectangle(Point.Empty, this.Size);

            Graphics g = Graphics.FromHdc(hdc);
            OnPaint(new PaintEventArgs(g, updateRect));
            g.Dispose();
          }
          // EndPaint must follow every BeginPaint, even when no device context was returned.
          UnsafeNativeMethods.EndPaint(Handle, ref ps);
          m.Result = new IntPtr(0);
          return;
        }
      }

      else if (m.Msg == WM_ERASEBKGND) {
        if (PaintBackground == null) {
          using (Graphics g = Graphics.FromHwnd(m.HWnd))
          using (SolidBrush brush = new SolidBrush(this.BackColor))
            g.FillRectangle(brush, new Rectangle(Point.Empty, this.Size));
        }
        // A non-zero result tells Windows the background was erased; zero leaves that to the paint
        // step.
        m.Result = new IntPtr(0);
        return;
      }

      base.WndProc(ref m);
    }

    /// <summary>
    /// Occurs when the paint background is in use.
    /// </summary>
    public event PaintEventHandler PaintBackground;
  }
}
