/*
 * Keeps the report's named formats: normal, title, total and four heading levels, each tagged with
 * a label. Names are resolved from labels, and then the styles in use are flagged.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class ReportStyles
    {
        private FormatStyle _normal = new FormatStyle { Label = "@LBL6" };
        private FormatStyle _title = new FormatStyle { Label = "@LBL83" };
        private FormatStyle _total = new FormatStyle { Label = "@LBL9" };
        /// <summary>
        /// ReportHeadings builds a new list on each call, so instances share no heading styles.
        /// </summary>
        private List<FormatStyle> _heading = ReportHeadings();
        private List<FormatStyle> _styles = new List<FormatStyle>();
        private List<string> _currentStyles = new List<string>();

        private static List<FormatStyle> ReportHeadings()
        {
            return new List<FormatStyle>() 
            {
                new FormatStyle { Label = "@LBL246" }, 
                new FormatStyle { Label = "@LBL247" }, 
                new FormatStyle { Label = "@LBL248" }, 
                new FormatStyle { Label = "@LBL249" }, 
            };
        }
        
        /// <summary>
        /// Styles ends up as Normal, Title, Total, then the four headings, seven in all. These are
        /// the references held at construction, so a later assignment to Normal, Title, Total or
        /// Heading does not change Styles.
        /// </summary>
        public ReportStyles()
        {
            Styles.Add(Normal);
            Styles.Add(Title);
            Styles.Add(Total);
            Styles.AddRange(Heading);
        }

        /// <summary>
        /// Returns the labels in Styles order, so index i matches Styles[i].
        /// </summary>
        public string[] Labels
        {
            get
            {
                var r = new string[Styles.Count];
                var i = 0;

                foreach (var s in Styles)
                {
                    r[i++] = s.Label;
                }

                return r;
            }
        }

        /// <summary>
        /// Write-only. A style whose label is missing from the dictionary gets an empty name.
        /// </summary>
        public Dictionary<string, string> Names
        {
            set
            {
                foreach (var s in Styles)
                {
                    s.Name = value.ContainsKey(s.Label) ? value[s.Label] : string.Empty;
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

        /// <summary>
        /// Present is matched on Name, so Names should be assigned first. A style with an empty
        /// name counts as present if the list holds an empty string.
        /// </summary>
        public List<string> CurrentStyles
        {
            get { return _currentStyles; }
            set
            {
                _currentStyles = value;

                foreach (var s in Styles)
                {
                    s.Present = CurrentStyles.Contains(s.Name);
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
