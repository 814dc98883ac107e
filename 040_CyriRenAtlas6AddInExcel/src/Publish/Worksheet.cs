/*
 * Builds a serializable snapshot of the Atlas formulas on one Excel worksheet for publishing. The
 * constructor asks Excel for the sheet's formula cells and keeps only those whose formula text
 * starts with "=Atlas" followed by the major version number. For each kept cell it records the A1
 * address, the formula and the value as text. COM objects it takes from Excel are registered with
 * a ComManager scoped to the constructor.
 */
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.AddIn.Excel.Publish
{
    [DataContract( IsReference = false, Namespace = "http://www.cyriren.com.au/Atlas6" )]
    public class Worksheet
    {
        private string _atlasFormulaPrefix;

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public List< FormulaItem > Formulas { get; private set; }

        public Worksheet( Microsoft.Office.Interop.Excel.Worksheet worksheet )
        {
            using( ComManager manager = new ComManager() )
            {
                Name = worksheet.Name;
                Formulas = new List< FormulaItem >();
                try
                {
                    // SpecialCells raises a COMException instead of returning an empty range when
                    // the sheet has no formula cells; the catch below handles that case.
                    Range range = manager.Add( worksheet.Cells.SpecialCells( XlCellType.xlCellTypeFormulas ) );
                    if( range != null )
                    {
                        foreach( Range cell in range )
                        {
                            string formula = AtlasFormulas.ExcelCore.GetFormula( cell );

                            if (IsAtlasFormula(formula))
                            {
                                Formulas.Add( new FormulaItem() { Address = cell.get_Address( Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing,
                                    Type.Missing ), Formula = formula, Value2 = cell.Value2.ToString() } );
                            }
                        }
                    }
                }
                catch( COMException ex )
                {
                    // Only the no-cells case is swallowed, recognised by the message text or by the
                    // used range holding no formulas. Any other COM error propagates.
                    const string c_noCellFoundMessage = "No cells were found.";
                    // HasFormula on the used range is true or false when all or none of its cells
                    // hold formulas and null when they are mixed, so only an explicit false counts
                    // as having no formulas.
                    object hasFormula = manager.Add( worksheet.UsedRange ).HasFormula;
                    if (ex.Message != c_noCellFoundMessage && !( hasFormula is bool && !(bool)hasFormula ) )
                    {
                        throw;
                    }
                }
            }
        }

        private bool IsAtlasFormula(string formula)
        {
            // The formula must be strictly longer than the prefix, so a bare prefix is rejected,
            // and the comparison is case-sensitive; for a major version of 6 the prefix is
            // "=Atlas6", so "=Atlas6X(...)" matches while "=atlas6X(...)" does not.
            return formula.Length > AtlasFormulaPrefix.Length && formula.Substring(0, AtlasFormulaPrefix.Length).Equals(AtlasFormulaPrefix);
        }

        private string AtlasFormulaPrefix
        {
            // Built on first use and cached in the field for the rest of the instance's life.
            get { return _atlasFormulaPrefix ?? (_atlasFormulaPrefix = string.Format("=Atlas{0}", AtlasVersion.MajorVersion)); }
        }
    }
}
