/*
 * View model for a dialog that confirms a workbook snapshot. Its texts and background switch on
 * whether the query, formula and published formula counts add up to more than zero. Its single
 * command runs Snapshot and then raises CloseRequest.
 */
using System;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class SnapshotWorkbookViewModel : ViewModelBase, IViewModelDialog
    {
        public int QueryCount { get; set; }
        public int FormulaCount { get; set; }
        public int PublishedFormulaCount { get; set; }

        public Action Snapshot { get; set; }

        /// <summary>
        /// A new command is built on each read; with no Atlas objects the button reads Close, but a
        /// Snapshot action that has been set still runs before closing.
        /// </summary>
        public RelayCommand SnapshotCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (Snapshot != null)
                    {
                        Snapshot();
                    }
                    Close();
                });
            }
        }

        private void Close()
        {
            if (CloseRequest != null)
            {
                CloseRequest();
            }
        }

        public string SnapshotCommandText => HasAtlasObjects ? "Snapshot workbook" : "Close";

        public string ActionBackground => HasAtlasObjects ? "#02a662" : "#a3171e";

        /// <summary>
        /// With 2 queries, 3 formulas and 1 published formula, the text reads 6 Atlas objects will
        /// be removed from this workbook.
        /// </summary>
        public string ActionDescription => HasAtlasObjects ?
            $"{AtlasObjectCount} Atlas objects will be removed from this workbook"
            : "There are no Atlas functions or Reports used in this workbook";

        public string NoticeLine0 => !HasAtlasObjects ? null
            : "This process is not reversible !";

        private bool HasAtlasObjects => GotAtlasObjects(AtlasObjectCount);
        private int AtlasObjectCount => FormulaCount + PublishedFormulaCount + QueryCount;

        private bool GotAtlasObjects(int objectCount) => !objectCount.Equals(0);

        public event Action CloseRequest;
    }
}
