/*
 * Holds two dictionaries pairing NewDataSource with NewDataSource and NewField with NewField, both
 * created empty in the constructor so callers can add entries without null checks.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class DuplicateLookup
    {

        #region Constructor
        public DuplicateLookup()
        {
            DsLookup = new Dictionary<NewDataSource, NewDataSource>();
            FieldsLookup = new Dictionary<NewField, NewField>();
        }
        #endregion

        public Dictionary<NewDataSource, NewDataSource> DsLookup { get; set; }
        public Dictionary<NewField, NewField> FieldsLookup { get; set; }
    }
}
