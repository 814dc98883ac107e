/*
 * Bindable report settings. Row insertion is on by default, the interactive and full-format flags
 * are off, and Layout starts at the enum's default value.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReportProperties : ViewModelBase, IQueryProperties
    {
        private bool _isInteractive = false;
        public bool IsInteractive { get { return _isInteractive; } set { Set(() => IsInteractive, ref _isInteractive, value); } }

        private bool _isRetainFullFormat = false;
        public bool IsRetainFullFormat { get { return _isRetainFullFormat; } set { Set(() => IsRetainFullFormat, ref _isRetainFullFormat, value); } }

        private bool _isRowInsert = true;
        public bool IsRowInsert { get { return _isRowInsert; } set { Set(() => IsRowInsert, ref _isRowInsert, value); } }

        private ReportLayout _layout;
        public ReportLayout Layout { get { return _layout; } set { Set(() => Layout, ref _layout, value); } }

        public NewReportProperties()
        {
        }

        public static NewReportProperties Sample
        {
            get { return new NewReportProperties(); }
        }

        /// <summary>
        /// Copies all four settings through the setters so bindings are notified; other must not be
        /// null.
        /// </summary>
        public void LoadFrom(NewReportProperties other)
        {
            IsInteractive = other.IsInteractive;
            IsRetainFullFormat = other.IsRetainFullFormat;
            IsRowInsert = other.IsRowInsert;
            Layout = other.Layout;
        }
    }
}
