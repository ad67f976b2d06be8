/*
 * Shows a label that, while hovered, switches to a hand cursor and swaps in HoverImage, and that
 * opens its Url when clicked. Mouse enter and leave drive ApplyHoverState unless HoverActive holds
 * the hover look on. backupImage keeps the image read before the swap so the leave can put it back
 * once. Clicking a mailto Url starts the shell handler, other Urls go to
 * MiscUtils.OpenLinkNewWindow, and with no Url the base click handling runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

internal sealed class HyperlinkLabel : TextLabelBase
{
  private Image backupImage;
  private bool hoverActive;
  private string navigateUrl;
  private Image hoverImage;

  public HyperlinkLabel() {
  }

  public string Url {
    get { return navigateUrl; }
    set { navigateUrl = value; }
  }

  public Image HoverImage {
    get { return hoverImage; }
    set { hoverImage = value; }
  }

  public bool HoverActive {
    get { return hoverActive; }
    set {
      hoverActive = value;
      ApplyHoverState(hoverActive);
    }
  }

  internal void ApplyHoverState(bool hover) {
    if (hover) {
      this.Cursor = Cursors.Hand;
      // The backupImage null check stops a second hover call from saving the hover image as the
      // backup; with no HoverImage only the cursor changes.
      if (this.backupImage == null && this.HoverImage != null) {
        this.backupImage = ReadImage();
        ApplyImage(this.HoverImage);
      }
    }
    else {
      this.Cursor = Cursors.Default;
      // Restores only after a swap, then clears the backup so the next hover saves again.
      if (this.backupImage != null) {
        ApplyImage(this.backupImage);
        this.backupImage = null;
      }
    }
  }
  
  protected override void OnMouseEnter(EventArgs e) {
    // While HoverActive is set, the pointer no longer changes the look; a disabled label ignores
    // it too.
    if (this.Enabled && !hoverActive)
      ApplyHoverState(true);
    base.OnMouseEnter(e);
  }

  protected override void OnMouseLeave(EventArgs e) {
    if (this.Enabled && !hoverActive)
      ApplyHoverState(false);
    base.OnMouseLeave(e);
  }
  
  protected override void OnClick(EventArgs e) {
    if (!string.IsNullOrEmpty(Url)) {
      // The shell opens mailto links through UseShellExecute; disposing the Process frees only the
      // object, not the started program.
      if (Url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) {
        using (Process proc = new Process()) {
          proc.StartInfo.FileName = Url;
          proc.StartInfo.UseShellExecute = true;
          proc.Start();
        }
      }
      else
        Devart.Shell.Common.Utils.MiscUtils.OpenLinkNewWindow(Devart.Shell.ServiceManager.Shell.ProductInfo, Url, "startpage");
    }
    else
      base.OnClick(e);
  }
}
