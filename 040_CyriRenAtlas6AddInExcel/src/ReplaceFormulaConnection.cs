/*
 * Renames data-connection references inside the formula of one Excel range. The constructor wraps
 * each given connection name in a DataConnection. ReplaceAll rewrites the range's formula text
 * with one regex pass per replacement and writes it back only when the formula was non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ReplaceFormulaConnection : IReplaceQueryConnections
    {
        private Range Range { get; set; }

        public ReplaceFormulaConnection( Range range , string[] connections)
        {
            Range = range;
            // Connections keeps the order of the input names; a null array makes the Select call
            // throw here.
            Connections = Enumerable.ToList<IDataConnection>(Enumerable.Cast<IDataConnection>((System.Collections.IEnumerable)Enumerable.Select<string, DataConnection>((IEnumerable<string>)connections, (string name) =>
            {
                return new DataConnection() { Name = name };
            })));
        }

        public List< IDataConnection > Connections { get; private set; }

        public void ReplaceAll( IEnumerable< ReplaceConnectionParameter > replacements )
        {
            try
            {
                string formula = AtlasFormulas.ExcelCore.GetFormula( Range );

                if( !string.IsNullOrEmpty( formula ) )
                {
                    foreach( var replacement in replacements )
                    {
                        // Old names match only as whole words and are escaped so regex characters
                        // in them are literal, while $ in the new name is doubled so it is not
                        // read as a substitution; replacements run in order, so renaming A to B
                        // and then B to C turns A into C.
                        formula = Regex.Replace( formula, string.Format( @"\b{0}\b", Regex.Escape( replacement.OldName ) ), replacement.NewName.Replace( "$", "$$" ) );
                    }

                    AtlasFormulas.ExcelCore.SetFormula( Range, formula );
                }

            }
            catch( Exception ex )
            {
                // Any failure, including one while writing the formula back, is logged and
                // swallowed, so the caller is not told.
                AtlasEventLog.Write( "Failed to change formula connection", ex, System.Diagnostics.EventLogEntryType.Error );
            }
        }


    }
}
