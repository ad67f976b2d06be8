// Stand-in for the DevExpress editors the application uses (DevExpress.XtraEditors): plain Windows
// Forms controls with the members the application sets.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// This stub has only these two border styles, while DevExpress also offers Simple, Flat,
    /// Style3D and others.
    /// </summary>
    public enum BorderStyles
    {
        Default,
        NoBorder
    }

    public enum ProgressViewStyle
    {
        Solid,
        Broken
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings of a progress bar; between BeginInit and EndInit its bar does not repaint.
    /// </summary>
    public class RepositoryItemProgressBar : ISupportInitialize
    {
        internal event EventHandler Changed;
        int initializing;

        public RepositoryItemProgressBar()
        {
            Maximum = 100;
            DisplayFormat = new FormatInfo();
            EditFormat = new FormatInfo();
            LookAndFeel = new UserLookAndFeel();
            Appearance = new AppearanceObject();
            StartColor = SystemColors.Highlight;
            EndColor = SystemColors.Highlight;
        }

        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public FormatInfo DisplayFormat { get; private set; }
        public FormatInfo EditFormat { get; private set; }
        /// <summary>
        /// This stub stores LookAndFeel and ReadOnly but never reads them when painting, while
        /// DevExpress paints its editors by their look and feel.
        /// </summary>
        public UserLookAndFeel LookAndFeel { get; private set; }
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public AppearanceObject Appearance { get; private set; }
        public ProgressViewStyle ProgressViewStyle { get; set; }
        public bool ShowTitle { get; set; }
        public bool ReadOnly { get; set; }

        public void BeginInit()
        {
            initializing++;
        }

        public void EndInit()
        {
            if (--initializing == 0 && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        internal bool Initializing
        {
            get { return initializing > 0; }
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraScrollableControl : ScrollableControl
    {
    }

    /// <summary>
    /// This is an ordinary Windows Forms button, with none of the appearance settings or skinning
    /// of the DevExpress SimpleButton.
    /// </summary>
    public class SimpleButton : Button
    {
    }

    /// <summary>
    /// A control with a DevExpress border style; NoBorder draws none.
    /// </summary>
    public class BaseControl : Control
    {
        BorderStyles borderStyle;

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                Invalidate();
            }
        }

        protected void DrawBorder(Graphics graphics)
        {
            if (borderStyle != BorderStyles.NoBorder)
                ControlPaint.DrawBorder(graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }

    /// <summary>
    /// A label whose text follows its appearance's horizontal alignment.
    /// </summary>
    public class LabelControl : Label
    {
        public LabelControl()
        {
            Appearance = new AppearanceObject();
        }

        public AppearanceObject Appearance { get; private set; }

        /// <summary>
        /// Of Appearance, only the horizontal alignment is used here; its colors and font are
        /// ignored, while a DevExpress label paints with them.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            TextAlign = Appearance.TextOptions.HAlignment == HorzAlignment.Center ? ContentAlignment.TopCenter : ContentAlignment.TopLeft;
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// A progress bar from Minimum to Maximum, filled from StartColor to EndColor, in blocks when
    /// the view style is Broken, with its display text as title.
    /// </summary>
    public class ProgressBarControl : Control
    {
        int position;

        public ProgressBarControl()
        {
            Properties = new RepositoryItemProgressBar();
            Properties.Changed += (sender, e) => Invalidate();
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public RepositoryItemProgressBar Properties { get; private set; }

        public int Position
        {
            get { return position; }
            set
            {
                position = Math.Max(Properties.Minimum, Math.Min(Properties.Maximum, value));
                if (!Properties.Initializing)
                    Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            AppearanceObject appearance = Properties.Appearance;
            Color back = appearance.Options.UseBackColor ? appearance.BackColor : SystemColors.Control;
            using (Brush brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, ClientRectangle);
            int range = Properties.Maximum - Properties.Minimum;
            int filled = range <= 0 ? 0 : (int)((long)(Width - 2) * (position - Properties.Minimum) / range);
            if (filled > 0)
            {
                Rectangle bar = new Rectangle(1, 1, filled, Height - 2);
                using (Brush brush = new LinearGradientBrush(new Rectangle(1, 1, Width - 2, Height - 2), Properties.StartColor, Properties.EndColor, LinearGradientMode.Horizontal))
                {
                    if (Properties.ProgressViewStyle == ProgressViewStyle.Broken)
                    {
                        int block = Math.Max(4, (Height - 2) * 2 / 3);
                        for (int x = bar.Left; x < bar.Right; x += block + 2)
                            e.Graphics.FillRectangle(brush, x, bar.Top, Math.Min(block, bar.Right - x), bar.Height);
                    }
                    else
                        e.Graphics.FillRectangle(brush, bar);
                }
            }
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            if (Properties.ShowTitle)
            {
                Color fore = appearance.Options.UseForeColor ? appearance.ForeColor : ForeColor;
                TextRenderer.DrawText(e.Graphics, Properties.DisplayFormat.GetDisplayText(position), Font, ClientRectangle, fore,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
