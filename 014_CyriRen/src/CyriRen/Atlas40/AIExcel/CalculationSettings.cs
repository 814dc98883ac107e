using Excel = Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas40.AIExcel
{
    /// <summary>
    /// Class to maintain calculation settings when
    /// Atlas is used with Excel and Excel has
    /// "Workbook Calculation" set to a setting other than
    /// Automatic
    /// </summary>
    class CalculationSettings
    {
        /// <summary>
        /// Stays false until a caller sets it; nothing in this class changes it on its own.
        /// </summary>
        private bool _isCalculationSet = false;

        /// <summary>
        /// Flag indicating whether Excel's
        /// Workbook Calculation has been changed
        /// by Atlas
        /// </summary>
        public bool IsCalculationSet
        {
            get
            {
                return _isCalculationSet;
            }
            set 
            { 
                _isCalculationSet = value; 
            }
        }

        /// <summary>
        /// Defaults to Automatic, so a mode that was never recorded reads as Automatic.
        /// </summary>
        private Excel.XlCalculation _calculationMode = Excel.XlCalculation.xlCalculationAutomatic;

        /// <summary>
        /// Excel Workbook calculation mode
        /// Manual, or Automatic
        /// </summary>
        public Excel.XlCalculation CalculationMode
        {
            get { return _calculationMode; }
            set { _calculationMode = value; }
        }
    }
}
