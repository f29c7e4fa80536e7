using System.Globalization;

namespace TypeLib
{
    public static class MyConvert
    {
        /// <summary>
        /// The number typed in the current culture, with a point or a comma as the separator; 0
        /// when the text is no number.
        /// </summary>
        public static decimal GetDecimal(string s)
        {
            var sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return decimal.TryParse((s ?? "").Trim().Replace(".", sep).Replace(",", sep), NumberStyles.Number, CultureInfo.CurrentCulture, out var d) ? d : 0m;
        }
    }
}
