// Stand-in for the Dynamics AX session state behind one Business Connector logon (user, company,
// transaction level with its undo log, infolog, session date) and for X++ value conversions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    internal sealed class AxSession
    {
        private sealed class Undo
        {
            public TableDef Table;
            public Dictionary<string, object> Row;
            public Dictionary<string, object> Old;   // update: values before; null otherwise
            public int Index = -1;                    // delete: position the row had
            public bool Inserted;
        }

        public AxStore Store;
        public UserDef User;
        public string Company;
        public string Language;
        public int TtsLevel;
        public TimeSpan DateOffset = TimeSpan.Zero;
        public readonly List<string> Infolog = new List<string>();
        private readonly List<Undo> _undo = new List<Undo>();

        public string Label(string labelId) => Store.Label(labelId, Language);

        #region Transactions

        public void TtsBegin() { TtsLevel++; }

        public void TtsCommit()
        {
            if (TtsLevel == 0)
                throw Error("Unbalanced TTS: ttsCommit without ttsBegin.");
            TtsLevel--;
            if (TtsLevel == 0) _undo.Clear();
        }

        /// <summary>ttsAbort rolls back the whole transaction, whatever its level.</summary>
        public void TtsAbort()
        {
            lock (Store.Sync)
            {
                // The undo log is replayed backwards over the store's in-memory rows, whereas AX
                // rolls the transaction back in its database.
                for (int i = _undo.Count - 1; i >= 0; i--)
                {
                    var u = _undo[i];
                    if (u.Inserted)
                        u.Table.Rows.Remove(u.Row);
                    else if (u.Old != null)
                    {
                        u.Row.Clear();
                        foreach (var kv in u.Old) u.Row[kv.Key] = kv.Value;
                    }
                    else
                        u.Table.Rows.Insert(Math.Min(u.Index, u.Table.Rows.Count), u.Row);
                }
            }
            _undo.Clear();
            TtsLevel = 0;
        }

        public void LogInsert(TableDef table, Dictionary<string, object> row)
        {
            if (TtsLevel > 0) _undo.Add(new Undo { Table = table, Row = row, Inserted = true });
        }

        public void LogUpdate(TableDef table, Dictionary<string, object> row)
        {
            if (TtsLevel > 0) _undo.Add(new Undo { Table = table, Row = row, Old = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase) });
        }

        public void LogDelete(TableDef table, Dictionary<string, object> row, int index)
        {
            if (TtsLevel > 0) _undo.Add(new Undo { Table = table, Row = row, Index = index });
        }

        /// <summary>
        /// An X++ error: the message goes to the infolog and, as in AX, an error inside a
        /// transaction aborts that transaction.
        /// </summary>
        public XppException Error(string message)
        {
            Infolog.Add(message);
            if (TtsLevel > 0) TtsAbort();
            return new XppException(message);
        }

        #endregion

        #region Security and companies

        public bool CompanyAccessible(string company)
        {
            if (string.IsNullOrEmpty(company)) return false;
            var dataArea = Store.Table("DataArea");
            var id = dataArea?.Field("Id");
            bool exists = id != null && dataArea.Rows.Any(r => string.Equals(XValue.Str(XValue.Read(r, id, 0)), company, StringComparison.OrdinalIgnoreCase));
            return exists && (User.Companies == null || User.Companies.Any(c => string.Equals(c, company, StringComparison.OrdinalIgnoreCase)));
        }

        public int TableRights(string tableName)
        {
            int access;
            return User.TableAccess.TryGetValue(tableName, out access) ? access : User.Access;
        }

        /// <summary>Companies whose rows a data source of the table sees.</summary>
        public bool RowInCompany(TableDef table, Dictionary<string, object> row, bool crossCompany, List<string> companyRange)
        {
            if (!table.PerCompany) return true;
            string rowCompany = row.ContainsKey("DataAreaId") ? row["DataAreaId"] as string : null;
            if (!crossCompany)
                return string.Equals(rowCompany, Company, StringComparison.OrdinalIgnoreCase);
            if (companyRange.Count > 0)
                return companyRange.Any(c => string.Equals(c, rowCompany, StringComparison.OrdinalIgnoreCase));
            return CompanyAccessible(rowCompany);
        }

        #endregion

        public DateTime Now => DateTime.UtcNow + DateOffset;
    }

    /// <summary>X++ values: typed field values, defaults, comparisons and argument conversions.</summary>
    internal static class XValue
    {
        public static readonly DateTime DateNull = new DateTime(1900, 1, 1);

        public static bool SplitArrayName(string name, out string baseName, out int index)
        {
            baseName = name;
            index = 0;
            int open = name.IndexOf('[');
            if (open <= 0 || !name.EndsWith("]")) return false;
            baseName = name.Substring(0, open);
            return int.TryParse(name.Substring(open + 1, name.Length - open - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        }

        public static object Default(FieldDef field)
        {
            switch (field.Type)
            {
                case "Integer":
                case "Time":
                case "Enum":
                    return 0;
                case "Int64":
                    return 0L;
                case "Real":
                    return 0m;
                case "Date":
                case "DateTime":
                    return DateNull;
                case "Guid":
                    return Guid.Empty;
                // A Container field also gets an empty string here, unlike AX, where an unset
                // container field holds an empty container.
                default:
                    return string.Empty;
            }
        }

        public static bool IsEmpty(FieldDef field, object value)
        {
            return value == null || Equals(value, Default(field));
        }

        public static object Read(Dictionary<string, object> row, FieldDef field, int arrayIndex)
        {
            object value;
            string key = arrayIndex > 1 ? field.Name + "[" + arrayIndex + "]" : field.Name;
            return row != null && row.TryGetValue(key, out value) && value != null ? value : Default(field);
        }

        /// <summary>Converts a value to the CLR type that holds the field's X++ type.</summary>
        public static object ToFieldType(AxStore store, FieldDef field, object value)
        {
            try
            {
                if (value is AxaptaRecord || value is AxaptaObject) throw new FormatException();
                var s = value as string;
                switch (field.Type)
                {
                    case "Integer":
                    case "Time":
                        return value is bool b1 ? (b1 ? 1 : 0) : s != null ? int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case "Int64":
                        return s != null ? long.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture) : Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    case "Real":
                        return s != null ? decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    case "Enum":
                        if (value is bool b2) return b2 ? 1 : 0;
                        if (s == null) return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        int n;
                        if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
                        var element = store.EnumNode(field.EnumType)?.Children.FirstOrDefault(c => string.Equals(c.Name, s.Trim(), StringComparison.OrdinalIgnoreCase));
                        if (element == null) throw new FormatException();
                        return int.Parse(element.Get("EnumValue"), CultureInfo.InvariantCulture);
                    case "Date":
                        return DateTime.SpecifyKind((s != null ? ParseDate(s) : Convert.ToDateTime(value, CultureInfo.InvariantCulture)).Date, DateTimeKind.Unspecified);
                    case "DateTime":
                        return s != null ? ParseDate(s) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    case "Guid":
                        return value is Guid ? value : Guid.Parse(s ?? value.ToString());
                    case "String":
                    case "VarString":
                    case "RString":
                        string text = value == null ? string.Empty : value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                        int size;
                        if (field.Node != null && int.TryParse(field.Prop("StringSize"), out size) && size > 0 && text.Length > size)
                            text = text.Substring(0, size);
                        return text;
                    default:
                        return value;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw new XppException(string.Format(CultureInfo.InvariantCulture,
                    "Wrong type of argument: '{0}' can't be assigned to field {1}.{2} ({3}).", value, field.Table.Name, field.Name, field.Type));
            }
        }

        public static DateTime ParseDate(string s)
        {
            s = s.Trim();
            DateTime d;
            var formats = new[] { "d\\\\M\\\\yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-dd HH:mm:ss", "d.M.yyyy", "d/M/yyyy" };
            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d)) return d;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>Compares two values of one field the way the database does (text ignores case).</summary>
        public static int Compare(object a, object b)
        {
            if (a is string || b is string)
                return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            if (a is DateTime da && b is DateTime db) return da.CompareTo(db);
            if (a is Guid ga && b is Guid gb) return ga.CompareTo(gb);
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
        }

        public static int Int(object o)
        {
            if (o is string s) return int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (o is bool b) return b ? 1 : 0;
            return Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        public static long Long(object o)
        {
            if (o is string s) return long.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
            return Convert.ToInt64(o, CultureInfo.InvariantCulture);
        }

        public static bool Bool(object o)
        {
            if (o is bool b) return b;
            if (o is string s) return bool.TryParse(s, out b) ? b : Int(s) != 0;
            return Convert.ToInt64(o, CultureInfo.InvariantCulture) != 0;
        }

        public static string Str(object o)
        {
            return o == null ? string.Empty : o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : o.ToString();
        }
    }
}
