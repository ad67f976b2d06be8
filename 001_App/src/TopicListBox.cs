/*
 * Lists help topics read from an embedded XML resource, each drawn as a bold blue name above a
 * black wrapped description. Fill loads the topics on the first call only. Measuring, painting and
 * hit testing all go through MeasureText, so they agree where a too-wide name is cut and the
 * Points string is appended. Frame must be set before painting, since PaintItem draws every item's
 * background through it. Only the name line of an item counts as a hit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

internal sealed class TopicListBox : OwnerDrawListBase, IRecentFilesView
{
  private BackgroundFrame frame;
  private Font defaultBoldFont, defaultFont;
  private SolidBrush blue, black;
  /// <summary>
  /// Width of the Points string in the bold font, measured once; a cut name reserves this much room
  /// and the string is drawn into it.
  /// </summary>
  private float pointsWidth;

  public event EventHandler ContentResized;

  public TopicListBox() {
    this.BackColor = Color.White;
    this.BorderStyle = BorderStyles.NoBorder;
    SetVariableHeight(true);

    this.defaultBoldFont = VisualStyleConstants.FontUIBold;
    this.defaultFont = VisualStyleConstants.FontUI;

    this.blue = new SolidBrush(Color.FromArgb(82, 127, 189));
    this.black = new SolidBrush(Color.FromArgb(0, 0, 0));

    this.Size = MinimalSize;

    SetDoubleBuffered(true);

    using (Graphics g = this.CreateGraphics())
      pointsWidth = g.MeasureString(Devart.DbForge.StudioSR.Points, defaultBoldFont).Width;
  }

  /// <summary>
  /// Only the two brushes are created here; the fonts come from VisualStyleConstants and are not
  /// disposed.
  /// </summary>
  protected override void Dispose(bool disposing) {
    if (disposing) {
      if (black != null) { black.Dispose(); black = null; }
      if (blue != null) { blue.Dispose(); blue = null; }
    }
    base.Dispose(disposing);
  }

  public Size MinimalSize {
    get {
      return new Size(250, 300);
    }
  }

  public BackgroundFrame Frame {
    get {
      return frame;
    }
    set {
      frame = value;
    }
  }

  public void Fill() {
    if (Items.Count == 0)
      InitializeTopics();
  }

  /// <summary>
  /// Without a Graphics or with an index out of range, the default height stays. The width leaves
  /// out a visible vertical scroll bar so text wraps inside the visible area.
  /// </summary>
  protected override void OnMeasureItem(MeasureItemEventArgs e) {
    if (e.Graphics != null && e.Index >= 0 && e.Index < this.Items.Count) {
      int w = Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0);
      Size sz = GetItemSize(e.Index, w);
      e.ItemHeight = sz.Height;
      e.ItemWidth = w;
    }
  }

  protected override void PaintItem(ListBoxDrawItemEventArgs e) {
    Graphics g = e.Graphics;
    Rectangle bounds = e.Bounds;
    // The last item's background reaches the bottom of the control so the empty space below the
    // list gets the frame's backdrop; the height is reset right after so text layout uses the real
    // item height.
    if (e.Index == Items.Count - 1)
      bounds.Height = Height - bounds.Top;

    frame.DrawBackground(this, g, bounds, Point.Empty);
    bounds.Height = e.Bounds.Height;

    HelpTopic topic = (HelpTopic)Items[e.Index];

    bool morePoints;
    // The name is measured without wrapping; if it is wider than the item, its rectangle is
    // shortened and the Points string is drawn right after it, which clips the name.
    SizeF sz1 = MeasureText(g, topic.Name, bounds.Width, out morePoints);
    SizeF sz2 = g.MeasureString(topic.Description, defaultFont, bounds.Width);

    RectangleF r = new RectangleF();

    r.X = bounds.Left;
    r.Y = bounds.Top;
    r.Width = sz1.Width;
    r.Height = sz1.Height;

    g.DrawString(topic.Name, defaultBoldFont, blue, r);
    if (morePoints) {
      r.X = r.Right;
      r.Width = pointsWidth;
      g.DrawString(Devart.DbForge.StudioSR.Points, defaultBoldFont, blue, r);
    }

    r.X = bounds.Left;
    r.Y = bounds.Top + sz1.Height;
    r.Width = bounds.Width;
    r.Height = sz2.Height;
    g.DrawString(topic.Description, defaultFont, black, r);

    // The focus rectangle is drawn only for the selected item while the control has focus;
    // NoFocusRect is cleared so DrawFocusRectangle draws it.
    if (e.Index == this.SelectedIndex && Focused)
      new DrawItemEventArgs(g, e.Appearance.Font, bounds, e.Index, e.State & ~DrawItemState.NoFocusRect, e.Appearance.ForeColor, e.Appearance.BackColor).DrawFocusRectangle();
  }

  protected override int IndexFromPointCustom(int x, int y) {
    int index = base.IndexFromPoint(new Point(x, y));
    if (index >= Items.Count) index = -1;
    if (index >= 0) {
      using (Graphics g = this.CreateGraphics()) {
        bool obscure;
        SizeF sz1;
        // With ushort.MaxValue as the width, a name is cut only past 65535 px, so normally its
        // full width is the clickable span.
        sz1 = MeasureText(g, ((HelpTopic)Items[index]).Name, ushort.MaxValue, out obscure);
        if (obscure)
          sz1.Width += pointsWidth;

        if ((int) sz1.Width < x)
          index = -1;
        else {
          // curY adds the heights of the items from TopIndex up to index, giving the item's top
          // relative to the first visible item.
          int curY = 0;
          for (int i = this.TopIndex; i < index; i++)
            curY += GetItemSize(i, Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0)).Height;

          if (y < curY || y > curY + (int) sz1.Height)
            index = -1;
        }
      }
    }

    return index;
  }

  protected override void OnSizeChanged(EventArgs e) {
    Invalidate();
    base.OnSizeChanged(e);
  }

  /// <summary>
  /// Example: a 300 px name in 200 px with pointsWidth 12 gives diff 100 and width 300-100-12 =
  /// 188, so name plus Points fill exactly 200.
  /// </summary>
  private SizeF MeasureText(Graphics g, string topicName, int width, out bool obscure) {
    obscure = false;
    SizeF sz1 = g.MeasureString(topicName, defaultBoldFont);
    float diff = sz1.Width - width;
    if (diff > 0) {
      sz1.Width = sz1.Width - diff - pointsWidth;
      obscure = true;
    }
    return sz1;
  }

  /// <summary>
  /// Height is the name line plus the wrapped description plus 10 px of padding; width is the wider
  /// of the two, and a cut name counts the Points string.
  /// </summary>
  private Size GetItemSize(int index, int w) {
    Size res = new Size();
    HelpTopic topic = (HelpTopic)Items[index];

    using (Graphics g = this.CreateGraphics()) {
      bool obscure;
      SizeF sz1 = MeasureText(g, topic.Name, w, out obscure);
      if (obscure) sz1.Width += pointsWidth;
      SizeF sz2 = g.MeasureString(topic.Description, defaultFont, w);

      res.Height = (int)(sz1.Height + sz2.Height + 10);
      res.Width = (int)Math.Max(sz1.Width, sz2.Width);
    }
    return res;
  }

  /// <summary>
  /// Expects the reader on a Topic start tag with Name, Description and Url children in that order,
  /// each holding plain text; each group of reads steps to a field's start tag, its text and its
  /// end tag. If the reader is not then on an end tag, it throws.
  /// </summary>
  private HelpTopic ReadTopic(System.Xml.XmlReader reader) {
    reader.Read();
    reader.Read(); //Name
    string name = reader.Value;
    reader.Read();

    reader.Read();
    reader.Read(); //Description
    string description = reader.Value;
    reader.Read();

    reader.Read();
    reader.Read(); //Url
    string url = reader.Value;
    reader.Read();

    if (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      throw new ArgumentException("EndElement expected but not found");

    return new HelpTopic(name, description, url, -1);
  }

  private void InitializeTopics() {
    // If the resource is missing from the entry assembly, a single placeholder topic is shown
    // instead.
    System.IO.Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("DocumentationTopics.xml");
    
    if (stream == null) {
      Items.Add(new HelpTopic("Error on loading documentation topics", ServiceManager.Shell.ProductInfo.GetString(ProductInfoString.Caption), "No topics found.", -1));
      return;
    }

    try {
      System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
      // With whitespace nodes skipped, the fixed read counts in ReadTopic land on elements and
      // text, and a null resolver leaves external references unresolved.
      reader.XmlResolver = null;
      reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
      reader.MoveToContent();
      if (reader.Name != "DocumentationTopics")
        throw new ArgumentException("First Root element must be 'DocumentationTopics'");

      // Each pass moves to the next node. The root's end tag or any node other than Topic ends the
      // loop; a Topic is parsed, and the trailing Read steps past its end tag.
      do {
        if (!reader.Read())
          throw new ArgumentException("An element was expected but could not be read in");

        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "DocumentationTopics")
          break;
        
        if (reader.Name != "Topic")
          break;

        Items.Add(ReadTopic(reader));

        reader.Read();

      } while (!reader.EOF);
    }
    catch (Exception ex) {
      // Errors are traced, not rethrown, so topics read before the failure stay in the list.
      ServiceManager.TraceException(null, ex);
    }
    finally {
      if (stream != null)
        stream.Close();
    }
  }
}
