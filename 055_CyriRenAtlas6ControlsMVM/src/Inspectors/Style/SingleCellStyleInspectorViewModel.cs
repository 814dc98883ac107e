/*
 * Style inspector for a single-cell query that exposes the query's formula and commands to change
 * its number of decimals.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Inspectors;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class SingleCellStyleInspectorViewModel : ViewModelBase, IQueryStyleInspector
    {
        public SingleCellStyleInspectorViewModel(IAtlasController atlas, NewClientQuery query)
        {
            this.Atlas = atlas;
            Query = query;
            // With a null query, Formula stays null until assigned.
            if (Query != null) {
                Formula = Query.Formula;
            }
        }

        public IAtlasController Atlas { get; }
        private NewClientQuery Query { get; set; }

        /// <summary>
        /// Instance built without a controller or query, holding a fresh NewFormula so the commands
        /// have a target.
        /// </summary>
        public static SingleCellStyleInspectorViewModel Sample
        {
            get
            {
                return new SingleCellStyleInspectorViewModel(null, null) {
                    Formula = new NewFormula()
                };
            }
        }
        public NewFormula Formula { get; set; }

        public RelayCommand IncreaseCommand
        {
            get
            {
                return new RelayCommand(() => Formula.NumDecimals++);
            }
        }

        public RelayCommand DecreaseCommand
        {
            get
            {
                // Decreasing is disabled at zero, so from 2 it steps to 1 and 0 and then stops;
                // increasing has no upper bound here.
                return new RelayCommand(() => Formula.NumDecimals--, () => Formula.NumDecimals > 0);
            }
        }
    }
}
