// Stand-in for AxaptaRecord of the Dynamics AX .NET Business Connector: a table buffer over the
// stand-in's in-memory rows. Inserts, updates and deletes change the rows and are undone by ttsAbort.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    /// <summary>
    /// Keeps a field-value copy of one stored row, with Source pointing at the shared row itself.
    /// ExecuteStmt filters the table's in-memory rows into a cursor, and Next loads them one at a
    /// time from its front. Insert, Update and Delete change the shared rows in place and log each
    /// change with the session so that ttsAbort can undo it. A numeric field id carries an array
    /// index in its upper 16 bits.
    /// </summary>
    public class AxaptaRecord : IDisposable
    {
        private readonly Axapta _axapta;
        private bool _forUpdate;
        private List<Dictionary<string, object>> _cursor;   // rows of the last ExecuteStmt still to fetch

        internal AxaptaRecord(Axapta axapta, TableDef table)
        {
            _axapta = axapta;
            Table = table;
            Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        internal TableDef Table { get; }
        internal Dictionary<string, object> Values { get; private set; }
        /// <summary>The stored row this buffer was read from, null for a new or empty buffer.</summary>
        internal Dictionary<string, object> Source { get; private set; }

        internal void Load(Dictionary<string, object> row, bool forUpdate)
        {
            Source = row;
            Values = row == null
                ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
            _forUpdate = forUpdate && row != null;
        }

        private AxSession Session => _axapta.Session;
        internal AxStore Store => _axapta.Session.Store;

        /// <summary>True when the last select found a record.</summary>
        public bool Found => Source != null;

        #region Fields

        public object get_Field(string fieldName)
        {
            lock (Session.Store.Sync)
            {
                int index;
                var field = FieldByName(fieldName, out index);
                return XValue.Read(Values, field, index);
            }
        }

        public object get_Field(int fieldId)
        {
            lock (Session.Store.Sync)
            {
                int index;
                var field = FieldById(fieldId, out index);
                return XValue.Read(Values, field, index);
            }
        }

        public void set_Field(string fieldName, object value)
        {
            lock (Session.Store.Sync)
            {
                int index;
                Set(FieldByName(fieldName, out index), index, value);
            }
        }

        public void set_Field(int fieldId, object value)
        {
            lock (Session.Store.Sync)
            {
                int index;
                Set(FieldById(fieldId, out index), index, value);
            }
        }

        private void Set(FieldDef field, int index, object value)
        {
            Values[index > 1 ? field.Name + "[" + index + "]" : field.Name] = XValue.ToFieldType(Session.Store, field, value);
        }

        internal FieldDef FieldByName(string fieldName, out int index)
        {
            string baseName;
            if (!XValue.SplitArrayName(fieldName, out baseName, out index)) index = 0;
            var field = Table.Field(baseName);
            if (field == null) throw Session.Error(string.Format("Field {0} does not exist in table {1}.", fieldName, Table.Name));
            return field;
        }

        internal FieldDef FieldById(int fieldId, out int index)
        {
            index = fieldId >> 16;
            var field = Table.Field(fieldId & 0xFFFF);
            if (field == null) throw Session.Error(string.Format(CultureInfo.InvariantCulture, "Field id {0} does not exist in table {1}.", fieldId, Table.Name));
            return field;
        }

        #endregion

        #region Select

        /// <summary>
        /// Runs an X++ select statement on this buffer, e.g.
        /// "select forupdate * from %1 where %1.RecId == 5637144577". The first match is loaded;
        /// Next fetches the following ones.
        /// </summary>
        public void ExecuteStmt(string statement)
        {
            lock (Session.Store.Sync)
            {
                var select = SelectStatement.Parse(statement, Session);
                var rows = Session.Store.RowsOf(Table).Where(r => Session.RowInCompany(Table, r, false, new List<string>()) && select.Matches(this, r)).ToList();
                _cursor = rows;
                _selectForUpdate = select.ForUpdate;
                Fetch();
            }
        }

        private bool _selectForUpdate;

        private void Fetch()
        {
            if (_cursor != null && _cursor.Count > 0)
            {
                Load(_cursor[0], _selectForUpdate);
                _cursor.RemoveAt(0);
            }
            else
            {
                Load(null, false);
                _cursor = null;
            }
        }

        /// <summary>Fetches the next record of the last ExecuteStmt; false when there is none.</summary>
        public bool Next()
        {
            lock (Session.Store.Sync)
            {
                Fetch();
                return Found;
            }
        }

        #endregion

        #region Write

        /// <summary>Fills a new buffer with the default value of every field.</summary>
        public void InitValue()
        {
            lock (Session.Store.Sync)
            {
                Load(null, false);
                foreach (var field in Table.Fields.Where(f => !f.System))
                    Values[field.Name] = XValue.Default(field);
            }
        }

        public void Clear()
        {
            lock (Session.Store.Sync) { Load(null, false); }
        }

        /// <summary>
        /// In this stub, Insert only calls DoInsert. In Dynamics AX, insert runs the table's own
        /// insert method when the application overrides it, and doInsert bypasses that override.
        /// Without application code the two behave the same here.
        /// </summary>
        public void Insert() { DoInsert(); }

        public void DoInsert()
        {
            lock (Session.Store.Sync)
            {
                if (Table.Kind != TableKind.Table)
                    throw Session.Error(string.Format("Cannot create a record in {0}: only tables can be written.", Table.Name));
                var row = new Dictionary<string, object>(Values, StringComparer.OrdinalIgnoreCase);
                row["RecId"] = Session.Store.NextRecId++;
                if (Table.PerCompany) row["DataAreaId"] = Session.Company;
                else row.Remove("DataAreaId");
                CheckUniqueIndexes(row, "create");
                Table.Rows.Add(row);
                Session.LogInsert(Table, row);
                Load(row, _forUpdate);
            }
        }

        public void Update()
        {
            lock (Session.Store.Sync)
            {
                CheckWritable("edit");
                var row = new Dictionary<string, object>(Values, StringComparer.OrdinalIgnoreCase);
                row["RecId"] = Source["RecId"];
                if (Source.ContainsKey("DataAreaId")) row["DataAreaId"] = Source["DataAreaId"];
                CheckUniqueIndexes(row, "edit");
                Session.LogUpdate(Table, Source);
                Source.Clear();
                foreach (var kv in row) Source[kv.Key] = kv.Value;
                Values = new Dictionary<string, object>(Source, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// In this stub, Delete only calls DoDelete. In Dynamics AX, delete runs the table's
        /// overridden delete method, and doDelete bypasses it. Without application code the two
        /// behave the same here.
        /// </summary>
        public void Delete() { DoDelete(); }

        public void DoDelete()
        {
            lock (Session.Store.Sync)
            {
                CheckWritable("delete");
                int index = Table.Rows.IndexOf(Source);
                if (index >= 0)
                {
                    Table.Rows.RemoveAt(index);
                    Session.LogDelete(Table, Source, index);
                }
                Load(null, false);
            }
        }

        private void CheckWritable(string operation)
        {
            string what = string.Format("Cannot {0} a record in {1} ({2}).", operation, Session.Label(Table.Node.Get("Label")), Table.Name);
            if (Table.Kind != TableKind.Table)
                throw Session.Error(what + " Only tables can be written.");
            if (Source == null || !Table.Rows.Contains(Source))
                throw Session.Error(what + " The record does not exist.");
            if (!_forUpdate)
                throw Session.Error(what + " The operation cannot be completed, since the record was not selected for update.");
            if (Session.TtsLevel == 0)
                throw Session.Error(what + " Update operations must be performed inside a transaction (ttsBegin/ttsCommit).");
        }

        /// <summary>Unique indexes (AllowDuplicates No) hold within a company.</summary>
        private void CheckUniqueIndexes(Dictionary<string, object> row, string operation)
        {
            foreach (var index in Table.Node.Child("Indexes").Children.Where(i => string.Equals(i.Get("AllowDuplicates"), "No", StringComparison.OrdinalIgnoreCase)))
            {
                var fields = index.Children.Select(c => Table.Field(c.Get("DataField"))).Where(f => f != null).ToList();
                if (fields.Count == 0) continue;
                var clash = Table.Rows.FirstOrDefault(other => !ReferenceEquals(other, Source)
                    && (!Table.PerCompany || string.Equals(other["DataAreaId"] as string, row["DataAreaId"] as string, StringComparison.OrdinalIgnoreCase))
                    && fields.All(f => XValue.Compare(XValue.Read(other, f, 0), XValue.Read(row, f, 0)) == 0));
                if (clash != null)
                    throw Session.Error(string.Format("Cannot {0} a record in {1} ({2}). {3}: {4}. The record already exists.",
                        operation, Session.Label(Table.Node.Get("Label")), Table.Name,
                        string.Join(", ", fields.Select(f => f.Name)), string.Join(", ", fields.Select(f => XValue.Str(XValue.Read(row, f, 0))))));
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// The kernel's field check: a value in a field with a table relation (its own or its
        /// extended data type's) must exist in the related table.
        /// </summary>
        public bool ValidateField(int fieldId)
        {
            lock (Session.Store.Sync)
            {
                int index = fieldId >> 16;
                var field = Table.Field(fieldId & 0xFFFF);
                if (field == null) return true;   // no such field: nothing to check
                var value = XValue.Read(Values, field, index);
                if (field.System || XValue.IsEmpty(field, value)) return true;
                foreach (var relation in Relations(field))
                {
                    var related = Session.Store.Table(relation.Key);
                    var relatedField = related?.Field(relation.Value);
                    if (relatedField == null) continue;
                    // A relation back to this very field (the key of the table its type refers
                    // to, e.g. CustGroup.CustGroup) is not checked, or no new key could be added.
                    if (related == Table && relatedField == field) continue;
                    bool exists = Session.Store.RowsOf(related).Any(r => Session.RowInCompany(related, r, false, new List<string>())
                        && XValue.Compare(XValue.Read(r, relatedField, 0), value) == 0);
                    if (!exists)
                    {
                        Session.Infolog.Add(string.Format("The value '{0}' in field '{1}' is not found in the relating table '{2}'.",
                            XValue.Str(value), FieldLabel(field), Session.Label(related.Node.Get("Label"))));
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>The kernel's record check: every mandatory field is filled in.</summary>
        public bool ValidateWrite()
        {
            lock (Session.Store.Sync)
            {
                bool valid = true;
                foreach (var field in Table.Fields.Where(f => !f.System && string.Equals(f.Prop("Mandatory"), "Yes", StringComparison.OrdinalIgnoreCase)))
                {
                    if (XValue.IsEmpty(field, XValue.Read(Values, field, 0)))
                    {
                        Session.Infolog.Add(string.Format("Field '{0}' must be filled in.", FieldLabel(field)));
                        valid = false;
                    }
                }
                return valid;
            }
        }

        public bool ValidateDelete()
        {
            return Found;
        }

        private string FieldLabel(FieldDef field)
        {
            string label = field.Prop("Label");
            if (string.IsNullOrEmpty(label))
                label = Session.Store.TypeChain(field.Edt).Select(t => t.Get("Label")).FirstOrDefault(l => !string.IsNullOrEmpty(l));
            return string.IsNullOrEmpty(label) ? field.Name : Session.Label(label);
        }

        /// <summary>Related table and field for a field: single-field table relations, then EDT relations.</summary>
        private IEnumerable<KeyValuePair<string, string>> Relations(FieldDef field)
        {
            foreach (var relation in Table.Node.Child("Relations").Children)
            {
                var links = relation.Children.Where(l => l.Get("Field") != null && l.Get("RelatedField") != null).ToList();
                if (links.Count == 1 && string.Equals(links[0].Get("Field"), field.Name, StringComparison.OrdinalIgnoreCase))
                    yield return new KeyValuePair<string, string>(relation.Get("Table"), links[0].Get("RelatedField"));
            }
            foreach (var type in Session.Store.TypeChain(field.Edt))
                foreach (var relation in type.Child("Relations").Children.Where(r => string.IsNullOrEmpty(r.Get("Value"))))
                    yield return new KeyValuePair<string, string>(relation.Get("Table"), relation.Get("RelatedField"));
        }

        #endregion

        /// <summary>
        /// Table methods are application code, which the stand-in does not have: a method the data
        /// declares with a Field (a display method, e.g. LedgerPeriodCode's FromDate) returns that
        /// field's stored value; every other call fails as X++ does for an unknown method.
        /// </summary>
        public object Call(string methodName, params object[] paramList)
        {
            var method = Table.Node.Child("Methods")?.Children.FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase));
            if (method?.Get("Field") != null)
                return get_Field(method.Get("Field"));
            throw Session.Error(string.Format("Method '{0}' in table '{1}' is not available (the AX stand-in has no application code).", methodName, Table.Name));
        }

        public void Dispose()
        {
            _cursor = null;
        }
    }
}
