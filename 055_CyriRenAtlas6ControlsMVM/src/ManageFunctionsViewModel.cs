/*
 * Backs a dialog that offers to restore previously removed Atlas functions. Every displayed text,
 * colour and visibility is derived from PublishedFormulaCount and PublishedDateTime. The unpublish
 * command runs the caller's UnpublishAction and then raises CloseRequest, so the host can close
 * the dialog. CreateSample and the SampleCreator indexer build preset instances with five
 * functions or none.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ManageFunctionsViewModel : ViewModelBase, IViewModelDialog
    {
        public Int32 PublishedFormulaCount { get; set; }
        public DateTime PublishedDateTime { get; set; }

        public Action UnpublishAction { get; set; }

        /// <summary>
        /// The getter builds a new command on each read. The action runs before CloseRequest, so
        /// the host closes the dialog only after the restore work returns.
        /// </summary>
        public RelayCommand UnpublishCommand => new RelayCommand(() =>
        {
            UnpublishAction?.Invoke();
            Close();
        });

        private void Close()
        {
            CloseRequest?.Invoke();
        }

        public event Action CloseRequest;

        public String PublishCommandText => HasPublishedFormulas ? "Restore Atlas functions" : "Close";

        /// <summary>
        /// The colour is picked from the same flag as the button text: one colour when nothing is
        /// published, another when there is.
        /// </summary>
        public String ActionBackground => !HasPublishedFormulas ? "#a3171e" : "#02a662";

        /// <summary>
        /// Any non-zero count counts as published, negative values included.
        /// </summary>
        public Boolean HasPublishedFormulas => !PublishedFormulaCount.Equals(0);

        public static ManageFunctionsViewModel CreateSample(bool hasPublished)
        {
            return new ManageFunctionsViewModel
            {
                PublishedFormulaCount = hasPublished ? 5 : 0,
                PublishedDateTime = DateTime.Now
            };
        }

        /// <summary>
        /// With PublishedFormulaCount 5 this reads "5 Atlas functions will be restored".
        /// </summary>
        public String ActionDescription => HasPublishedFormulas
                    ? $"{PublishedFormulaCount} Atlas functions will be restored"
                    : "No Atlas functions to restore";

        public String NoticeLine0 => HasPublishedFormulas
                    ? "Changes should not have been made to the structure of this"
                    : String.Empty;

        /// <summary>
        /// The "g" format gives the general short date plus short time in the current culture.
        /// </summary>
        public String NoticeLine1 => HasPublishedFormulas
                    ? $"workbook since functions were removed on {PublishedDateTime:g}"
                    : String.Empty;

        public Visibility HasPublishedVisibility => !HasPublishedFormulas ? Visibility.Collapsed : Visibility.Visible;

        public static SampleCreator Sample => new SampleCreator();

        /// <summary>
        /// The indexer lets code or a binding path pick a sample by flag, e.g. Sample[true] yields
        /// a count of 5.
        /// </summary>
        public class SampleCreator
        {
            public ManageFunctionsViewModel this[bool hasPublished] => CreateSample(hasPublished);
        }
    }
}
