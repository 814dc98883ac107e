/*
 * Pairs the delegate that chooses a Formatter for a report column and formatter type with a flag
 * that tells writers whether header strings get a leading apostrophe.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class FormatterProvider
    {
        public GetColumnFormatterDelegate GetFormatter { get; set; }
        public bool MustPrefixHeaderText { get; set; }

        public FormatterProvider(GetColumnFormatterDelegate getFormatter, bool mustPrefixHeaderText)
        {
            GetFormatter = getFormatter;
            MustPrefixHeaderText = mustPrefixHeaderText;
        }
    }

    
}
