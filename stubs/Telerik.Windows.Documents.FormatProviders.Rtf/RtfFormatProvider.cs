// Stand-in for Telerik UI for WPF RTF format provider (Telerik.Windows.Documents.FormatProviders.Rtf):
// reads an RTF stream into a RadDocument, one paragraph per \par, keeping the text and dropping
// formatting and destination groups (font and colour tables, \* groups).
using System.IO;
using System.Text;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Rtf
{
    public class RtfFormatProvider
    {
        private static readonly string[] SkippedDestinations = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer" };

        // RTF is 7-bit text; \'hh escapes are bytes of the ANSI code page (1252, RTF's default).
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        /// <summary>
        /// Telerik's provider builds sections, paragraphs and spans with their formatting; this
        /// stub keeps only each paragraph's plain text and drops fonts, colours, styles, pictures,
        /// headers and footers.
        /// </summary>
        public RadDocument Import(Stream input)
        {
            string rtf = new StreamReader(input, Ansi).ReadToEnd();
            var document = new RadDocument();
            var paragraph = new StringBuilder();
            int depth = 0;
            int skipFrom = -1;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    depth++;
                    if (skipFrom < 0 && i + 2 < rtf.Length && rtf[i + 1] == '\\' && (rtf[i + 2] == '*' || IsSkipped(rtf, i + 2)))
                        skipFrom = depth;
                }
                else if (c == '}')
                {
                    if (depth == skipFrom)
                        skipFrom = -1;
                    depth--;
                }
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    char next = rtf[i + 1];
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        if (skipFrom < 0)
                            paragraph.Append(next);
                        i++;
                    }
                    else if (next == '\'' && i + 3 < rtf.Length)
                    {
                        if (skipFrom < 0)
                            paragraph.Append(Ansi.GetString(new[] { System.Convert.ToByte(rtf.Substring(i + 2, 2), 16) }));
                        i += 3;
                    }
                    else
                    {
                        int start = i + 1;
                        int end = start;
                        while (end < rtf.Length && char.IsLetter(rtf[end]))
                            end++;
                        string word = rtf.Substring(start, end - start);
                        int numberStart = end;
                        while (end < rtf.Length && (char.IsDigit(rtf[end]) || (end == numberStart && rtf[end] == '-')))
                            end++;
                        string number = rtf.Substring(numberStart, end - numberStart);
                        if (end < rtf.Length && rtf[end] == ' ')
                            end++;
                        i = end - 1;
                        if (skipFrom >= 0)
                            continue;
                        // Here \line ends a paragraph too, whereas Telerik's importer, as RTF
                        // defines it, keeps it as a line break within the same paragraph.
                        if (word == "par" || word == "line")
                        {
                            document.Paragraphs.Add(paragraph.ToString());
                            paragraph.Clear();
                        }
                        else if (word == "tab")
                            paragraph.Append('\t');
                        else if (word == "u" && number.Length > 0)
                        {
                            paragraph.Append((char)short.Parse(number));
                            if (i + 1 < rtf.Length && rtf[i + 1] == '?')
                                i++;
                        }
                    }
                }
                else if (skipFrom < 0 && depth > 0 && c != '\r' && c != '\n')
                {
                    paragraph.Append(c);
                }
            }
            if (paragraph.Length > 0)
                document.Paragraphs.Add(paragraph.ToString());
            return document;
        }

        private static bool IsSkipped(string rtf, int at)
        {
            foreach (var destination in SkippedDestinations)
            {
                if (string.CompareOrdinal(rtf, at, destination, 0, destination.Length) == 0)
                    return true;
            }
            return false;
        }
    }
}
