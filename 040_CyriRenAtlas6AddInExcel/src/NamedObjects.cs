/*
 * Collects the names of tables, sheet-level names and pivot tables from one worksheet or every
 * worksheet of a workbook, optionally keeping only those that start with a given prefix. Each
 * constructor calls Load once per sheet, and Load appends to three lists, so a name repeated on
 * several sheets appears several times. Contains checks all three lists by exact, case-sensitive
 * match. The lists are returned directly, so changes made by callers affect later Contains
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class NamedObjects
    {
        private List<string> _listObjects = new List<string>();
        private List<string> _namedRanges = new List<string>();
        private List<string> _pivotTables = new List<string>();

        public NamedObjects(_Workbook workbook)
        {
            foreach (_Worksheet worksheet in workbook.Worksheets)
            {
                // An empty prefix means no filtering, so every object on every sheet is collected.
                Load(worksheet, string.Empty);
            }
        }

        public NamedObjects(_Worksheet worksheet)
        {
            Load(worksheet, string.Empty);
        }

        public NamedObjects(_Worksheet worksheet, string name)
        {
            Load(worksheet, name);
        }

        void Load(_Worksheet worksheet, string name)
        {
            _listObjects.AddRange(ListObjectsLoad(worksheet, name));
            _namedRanges.AddRange(NamedRangesLoad(worksheet, name));
            _pivotTables.AddRange(PivotTablesLoad(worksheet, name));
        }

        public bool Contains(string name)
        {
            return _listObjects.Contains(name) || _namedRanges.Contains(name) || _pivotTables.Contains(name);
        }

        public List<string> ListObjects
        {
            get { return _listObjects; }
        }

        public List<string> NamedRanges
        {
            get { return _namedRanges; }
        }

        public List<string> PivotTables
        {
            get { return _pivotTables; }
        }

        static List<string> ListObjectsLoad(_Worksheet worksheet, string name)
        {
            var listObjects = new List<string>();

            foreach (ListObject o in worksheet.ListObjects)
            {
                var objName = o.Name;
                // An empty prefix accepts every table; otherwise the name must begin with the
                // prefix, compared ordinally and case-sensitively, so prefix "Sales" keeps
                // "Sales2" but not "sales1" or "Sal".
                if (name.Length.Equals(0) || (objName.Length >= name.Length && objName.Substring(0, name.Length).Equals(name)))
                {
                    listObjects.Add(objName);
                }
            }

            return listObjects;
        }

        static List<string> NamedRangesLoad(_Worksheet worksheet, string name)
        {
            var namedRanges = new List<string>();

            foreach (Name n in worksheet.Names)
            {
                var objName = n.Name;

                // Sheet-scoped names come back as "Sheet1!Total"; the text after the first '!' is
                // kept, and a name with no '!' gives IndexOf -1, so the whole name is kept. Both
                // the prefix test and the stored value use this stripped form.
                var sheetName = objName.Substring(objName.IndexOf('!') + 1);
                if (name.Length.Equals(0) || (sheetName.Length >= name.Length && sheetName.Substring(0, name.Length).Equals(name)))
                {
                    namedRanges.Add(sheetName);
                }
            }

            return namedRanges;
        }

        static List<string> PivotTablesLoad(_Worksheet worksheet, string name)
        {
            var pivotTables = new List<string>();

            // Calling PivotTables with Type.Missing returns the whole collection rather than a
            // single table.
            foreach (PivotTable p in (PivotTables)worksheet.PivotTables(Type.Missing))
            {
                var objName = p.Name;

                if (name.Length.Equals(0) || (objName.Length >= name.Length && objName.Substring(0, name.Length).Equals(name)))
                {
                    pivotTables.Add(objName);
                }
            }

            return pivotTables;
        }
    }
}
