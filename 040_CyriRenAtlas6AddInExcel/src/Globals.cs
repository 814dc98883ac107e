/*
 * Holds the add-in object and the Excel application factory in static slots that can each be
 * filled only once. The private constructor keeps the class from being instantiated.
 */
namespace CyriRen.Atlas6.AddIn.Excel
{
    /// <summary>
    /// The add-in's global objects, set once as the host starts the add-in.
    /// </summary>
    internal sealed class Globals
    {
        private Globals()
        {
        }

        private static ThisAddIn _ThisAddIn;

        private static Microsoft.Office.Tools.Excel.ApplicationFactory _factory;

        internal static ThisAddIn ThisAddIn
        {
            get { return _ThisAddIn; }
            // Write-once rule: the first assignment stores the value, and any later one throws
            // NotSupportedException. Assigning null leaves the slot empty, so a later assignment
            // still succeeds.
            set
            {
                if (_ThisAddIn == null)
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory
        {
            get { return _factory; }
            // This uses the same write-once rule as ThisAddIn.
            set
            {
                if (_factory == null)
                {
                    _factory = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
