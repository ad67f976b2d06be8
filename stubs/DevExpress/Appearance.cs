// Stand-in for the DevExpress appearance, format and look-and-feel settings the application sets.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    /// <summary>
    /// DevExpress also has Near and Far alignments, which this stub lacks.
    /// </summary>
    public enum HorzAlignment
    {
        Default,
        Center
    }

    public enum FormatType
    {
        None,
        Custom
    }

    /// <summary>
    /// How a value is turned into text: with FormatType.Custom, through the Format provider.
    /// </summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public IFormatProvider Format { get; set; }

        public string GetDisplayText(object value)
        {
            // Custom output here is the provider applied to a plain {0}, because this stub has no
            // FormatString, which DevExpress FormatInfo applies.
            return FormatType == FormatType.Custom && Format != null ? string.Format(Format, "{0}", value) : Convert.ToString(value);
        }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    public class AppearanceObject
    {
        public AppearanceObject()
        {
            Options = new AppearanceOptions();
            TextOptions = new TextOptions();
        }

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle
    {
        Flat,
        UltraFlat
    }

    public class UserLookAndFeel
    {
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; }
        public bool UseWindowsXPTheme { get; set; }
    }
}
