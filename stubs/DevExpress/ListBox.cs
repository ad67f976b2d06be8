// Stand-in for the DevExpress list box (DevExpress.XtraEditors): an owner-drawn list of items with
// fixed or measured heights, a vertical scroll bar when they do not fit, selection by mouse, and
// OnDrawItem for each visible item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class ListBoxDrawItemEventArgs : EventArgs
    {
        public ListBoxDrawItemEventArgs(Graphics graphics, AppearanceObject appearance, Rectangle bounds, int index, DrawItemState state)
        {
            Graphics = graphics;
            Appearance = appearance;
            Bounds = bounds;
            Index = index;
            State = state;
        }

        public Graphics Graphics { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public Rectangle Bounds { get; private set; }
        public int Index { get; private set; }
        public DrawItemState State { get; private set; }

        /// <summary>
        /// Set by a handler that drew the item itself.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Items here can only be read by index and appended, while the DevExpress collection also
    /// offers insertion, AddRange and BeginUpdate/EndUpdate batching.
    /// </summary>
    public class ListBoxItemCollection : CollectionBase
    {
        readonly BaseListBoxControl owner;

        internal ListBoxItemCollection(BaseListBoxControl owner)
        {
            this.owner = owner;
        }

        public object this[int index]
        {
            get { return List[index]; }
        }

        public int Add(object item)
        {
            return List.Add(item);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            owner.OnItemsChanged();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            owner.OnItemsChanged();
        }

        protected override void OnClearComplete()
        {
            owner.OnItemsChanged();
        }
    }

    public class ListBoxScrollInfo
    {
        readonly VScrollBar scrollBar;

        internal ListBoxScrollInfo(VScrollBar scrollBar)
        {
            this.scrollBar = scrollBar;
        }

        public bool VScrollVisible
        {
            get { return scrollBar.Visible; }
        }
    }

    public class BaseListBoxControl : BaseControl
    {
        readonly VScrollBar scrollBar = new VScrollBar();
        readonly List<int> heights = new List<int>();
        int selectedIndex = -1;
        int itemHeight;
        bool layoutValid;

        public BaseListBoxControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
            Items = new ListBoxItemCollection(this);
            Appearance = new AppearanceObject { ForeColor = SystemColors.WindowText };
            ScrollInfo = new ListBoxScrollInfo(scrollBar);
            scrollBar.Dock = DockStyle.Right;
            scrollBar.Visible = false;
            scrollBar.ValueChanged += (sender, e) => Invalidate();
            Controls.Add(scrollBar);
            BackColor = SystemColors.Window;
        }

        public event EventHandler SelectedIndexChanged;

        public ListBoxItemCollection Items { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        protected ListBoxScrollInfo ScrollInfo { get; private set; }

        /// <summary>
        /// When set, each item's height comes from OnMeasureItem instead of ItemHeight.
        /// </summary>
        protected bool VariableHeightItems
        {
            get { return variableHeightItems; }
            set
            {
                variableHeightItems = value;
                OnItemsChanged();
            }
        }
        bool variableHeightItems;

        public int ItemHeight
        {
            get { return itemHeight > 0 ? itemHeight : Font.Height + 4; }
            set
            {
                itemHeight = value;
                OnItemsChanged();
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count)
                    value = -1;
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                Invalidate();
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        public int TopIndex
        {
            get { return scrollBar.Visible ? scrollBar.Value : 0; }
            set
            {
                UpdateLayout();
                if (scrollBar.Visible)
                    scrollBar.Value = Math.Max(0, Math.Min(value, scrollBar.Maximum));
            }
        }

        /// <summary>
        /// The index of the item at a point of the client area, or -1.
        /// </summary>
        public int IndexFromPoint(Point point)
        {
            UpdateLayout();
            if (point.X < 0 || point.X >= ItemsWidth)
                return -1;
            int top = 0;
            for (int index = TopIndex; index < heights.Count; index++)
            {
                if (point.Y >= top && point.Y < top + heights[index])
                    return index;
                top += heights[index];
            }
            return -1;
        }

        protected virtual void OnMeasureItem(MeasureItemEventArgs e)
        {
        }

        /// <summary>
        /// Draws an item: by default its background and its text.
        /// </summary>
        protected virtual void OnDrawItem(ListBoxDrawItemEventArgs e)
        {
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (Brush back = new SolidBrush(selected ? SystemColors.Highlight : BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            TextRenderer.DrawText(e.Graphics, Convert.ToString(Items[e.Index]), Font, e.Bounds,
                selected ? SystemColors.HighlightText : e.Appearance.ForeColor, TextFormatFlags.VerticalCenter);
        }

        internal void OnItemsChanged()
        {
            layoutValid = false;
            if (selectedIndex >= Items.Count)
                selectedIndex = -1;
            Invalidate();
        }

        int ItemsWidth
        {
            get { return ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0); }
        }

        void UpdateLayout()
        {
            if (layoutValid)
                return;
            layoutValid = true;
            heights.Clear();
            using (Graphics graphics = CreateGraphics())
            {
                for (int index = 0; index < Items.Count; index++)
                {
                    MeasureItemEventArgs e = new MeasureItemEventArgs(graphics, index, ItemHeight);
                    if (variableHeightItems)
                        OnMeasureItem(e);
                    heights.Add(e.ItemHeight);
                }
            }
            int total = 0, fitting = 0;
            foreach (int height in heights)
                total += height;
            for (int index = heights.Count - 1, room = ClientSize.Height; index >= 0 && room >= heights[index]; index--, fitting++)
                room -= heights[index];
            scrollBar.Visible = total > ClientSize.Height;
            scrollBar.Maximum = Math.Max(0, heights.Count - 1);
            scrollBar.LargeChange = Math.Max(1, fitting);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            layoutValid = false;
            base.OnSizeChanged(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            layoutValid = false;
            base.OnFontChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            UpdateLayout();
            using (Brush back = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(back, ClientRectangle);
            int top = 0;
            for (int index = TopIndex; index < heights.Count && top < ClientSize.Height; index++)
            {
                DrawItemState state = DrawItemState.None;
                if (index == selectedIndex)
                    state |= DrawItemState.Selected | (Focused ? DrawItemState.Focus : DrawItemState.None);
                OnDrawItem(new ListBoxDrawItemEventArgs(e.Graphics, Appearance, new Rectangle(0, top, ItemsWidth, heights[index]), index, state));
                top += heights[index];
            }
            DrawBorder(e.Graphics);
            base.OnPaint(e);
        }

        /// <summary>
        /// Selection changes only with the left mouse button here; this stub has no keyboard
        /// navigation, unlike the DevExpress list box, where arrow keys move the selection.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (e.Button == MouseButtons.Left)
            {
                int index = IndexFromPoint(e.Location);
                if (index >= 0)
                    SelectedIndex = index;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            TopIndex -= Math.Sign(e.Delta);
            base.OnMouseWheel(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }
    }
}
