namespace Devart.Shell
{
    /// <summary>
    /// Strings, used in default type formats configurations.
    /// </summary>
    static class CommonTypeFormats
    {
        /// <summary>
        /// Format, used by default to format int values.
        /// </summary>
        public const string FormatInt = "FormatInt";
        /// <summary>
        /// Format, used by default to format double values.
        /// </summary>
        public const string FormatFloat = "FormatFloat";
        /// <summary>
        /// Format, used by default to format currencies.
        /// </summary>
        public const string FormatCurrency = "FormatCurrency";
        /// <summary>
        /// Format, used by default to format boolean values.
        /// </summary>
        public const string FormatBool = "FormatBool";
        /// <summary>
        /// Format, used by default to format dates.
        /// </summary>
        public const string FormatDate = "FormatDate";
        /// <summary>
        /// Format, used by default to format times.
        /// </summary>
        public const string FormatTime = "FormatTime";
        /// <summary>
        /// Format, used by default to format date / time values.
        /// </summary>
        public const string FormatDateTime = "FormatDateTime";
        /// <summary>
        /// Format, used by default to format strings.
        /// </summary>
        public const string FormatString = "FormatString";
        /// <summary>
        /// Format, used by default to format hexadecimal data.
        /// </summary>
        public const string FormatHexString = "FormatHexString";
        /// <summary>
        /// Text, used by default for null values.
        /// </summary>
        public const string NullText = "NullText";
    }
}
