namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public static class XLString
    {
        /// <summary>
        /// Turns a label into text that can sit inside a double-quoted string literal of a
        /// spreadsheet formula. For example, say "hi" becomes say
        /// "&amp;Char(34)&amp;"hi"&amp;Char(34)&amp;", which the formula joins back into the
        /// original label. A null label throws here.
        /// </summary>
        public static string XLLabel(this string label)
        {
            // Only double quotes are changed. The caller must still put the result between its own
            // pair of quotes.
            return label.Replace("\"", "\"&Char(34)&\""); // double quotation is a string limiter in Excel formula, so double quotations inside a string is replaced here
        }
    }
}
