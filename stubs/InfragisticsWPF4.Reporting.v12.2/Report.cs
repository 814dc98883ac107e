// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Reporting.v12.2): a report of sections,
// each a WPF visual on its own page, and its preview: the pages of a fixed document shown in a
// plain WPF DocumentViewer.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Infragistics.Windows.Reporting
{
    public class ReportSettings
    {
        public Thickness Margin { get; set; }
    }

    public abstract class ReportSection
    {
        internal abstract Visual Visual { get; }
    }

    /// <summary>
    /// A section showing a visual of the application.
    /// </summary>
    public class EmbeddedVisualReportSection : ReportSection
    {
        private readonly Visual _visual;

        public EmbeddedVisualReportSection(Visual visual)
        {
            _visual = visual;
        }

        internal override Visual Visual { get { return _visual; } }
    }

    public class Report
    {
        private readonly List<ReportSection> _sections = new List<ReportSection>();
        private readonly ReportSettings _reportSettings = new ReportSettings();

        public IList<ReportSection> Sections { get { return _sections; } }

        public ReportSettings ReportSettings { get { return _reportSettings; } }
    }

    /// <summary>
    /// Previews a report: one page per section, the section's visual painted at its size.
    /// </summary>
    public class XamReportPreview : ContentControl
    {
        public void GeneratePreview(Report report, bool showDialog, bool showPrintDialog)
        {
            FixedDocument document = new FixedDocument();
            foreach (ReportSection section in report.Sections)
            {
                FrameworkElement element = section.Visual as FrameworkElement;
                double width = element != null ? element.ActualWidth : 0;
                double height = element != null ? element.ActualHeight : 0;
                Thickness margin = report.ReportSettings.Margin;
                FixedPage page = new FixedPage { Width = width + margin.Left + margin.Right, Height = height + margin.Top + margin.Bottom };
                Border picture = new Border { Width = width, Height = height, Background = new VisualBrush(section.Visual) };
                FixedPage.SetLeft(picture, margin.Left);
                FixedPage.SetTop(picture, margin.Top);
                page.Children.Add(picture);
                PageContent content = new PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(page);
                document.Pages.Add(content);
            }
            Content = new DocumentViewer { Document = document };
        }
    }
}
