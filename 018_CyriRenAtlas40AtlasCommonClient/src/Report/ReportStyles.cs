/*
 * Keeps the report's format styles: normal, title, total and four headings, each identified by a
 * label key. The constructor collects them in Styles. The Names setter then gives each style a
 * name looked up by its label, and the CurrentStyles setter marks a style Present when its name is
 * in the list. Names must therefore be set before CurrentStyles, or Present is computed from stale
 * names.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class ReportStyles
    {
        private static List<FormatStyle> ReportHeadings()
        {
            return new List<FormatStyle>() {
                new FormatStyle{ Label= "@LBL246"},
                new FormatStyle{ Label= "@LBL247"},
                new FormatStyle{ Label= "@LBL248"},
                new FormatStyle{ Label= "@LBL249"}};
        }

        private FormatStyle _normal = new FormatStyle { Label = "@LBL6"};
        private FormatStyle _title = new FormatStyle { Label = "@LBL83" };
        private FormatStyle _total = new FormatStyle {  Label = "@LBL9" };
        private List<FormatStyle> _heading = ReportHeadings();
        private List<FormatStyle> _styles = new List<FormatStyle>();
        private List<string> _currentStyles = new List<string>();

        /// <summary>
        /// Styles holds the instances present at construction, in the order normal, title, total,
        /// headings; replacing Normal, Title, Total or Heading afterwards does not change it.
        /// </summary>
        public ReportStyles()
        {
            Styles.Add(Normal);
            Styles.Add(Title);
            Styles.Add(Total);
            Styles.AddRange(Heading);
        }

        public string[] Labels 
        {
            get
            {
                // One label per entry in Styles, in list order, which gives seven after
                // construction.
                string[] labels = new string[Styles.Count];
                int count = 0;
                foreach (FormatStyle style in Styles)
                {
                    labels[count++] = style.Label;
                }
                return labels;
            }
        }

        public Dictionary<string, string> Names
        {
            set
            {
                foreach (FormatStyle style in Styles)
                {
                    // A label missing from the map gives an empty name, not null. For example, a
                    // map holding only the normal style's label names that style and blanks the
                    // other six.
                    style.Name = value.ContainsKey(style.Label) ? value[style.Label] : string.Empty;
                }
            }
        }

        public FormatStyle Normal
        {
            get { return _normal; }
            set { _normal = value; }
        }

        public FormatStyle Title 
        { 
            get { return _title; }
            set { _title = value; }
        }

        public List<FormatStyle> Heading
        {
            get { return _heading; }
            set { _heading = value; }
        }

        public List<FormatStyle> Styles
        {
            get { return _styles; }
        }

        public List<string> CurrentStyles
        {
            get { return _currentStyles; }
            set 
            { 
                _currentStyles = value;
                foreach (FormatStyle style in Styles)
                {
                    // Uses whatever names Names last set; a style with an empty name counts as
                    // present if the list contains an empty string.
                    style.Present = CurrentStyles.Contains(style.Name);
                }
            }
        }

        public FormatStyle Total
        {
            get { return _total; }
            set { _total = value; }
        }
    }
}
