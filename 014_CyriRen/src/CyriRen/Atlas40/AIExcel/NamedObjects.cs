/*
 * Collects the names of tables (list objects), sheet-level named ranges and pivot tables from one
 * worksheet or from every worksheet of a workbook. A non-empty name argument keeps only names that
 * start with it. Each constructor calls Load once per worksheet, and Load appends to the three
 * lists, so a workbook's lists hold entries in sheet order and may contain repeats. Contains then
 * tests a name against all three lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
namespace CyriRen.Atlas40.AIExcel {
  public class NamedObjects {
    private List<string> _listObjects = new List<string>();
    private List<string> _namedRanges = new List<string>();
    private List<string> _pivotTables = new List<string>();

    public NamedObjects(Excel._Workbook workbook) {
      foreach (Excel._Worksheet worksheet in workbook.Worksheets) {
        Load(worksheet, String.Empty);
      }
    }

    public NamedObjects(Excel._Worksheet worksheet) {
      Load(worksheet, string.Empty);
    }

    public NamedObjects(Excel._Worksheet worksheet, string name) {
      Load(worksheet, name);
    }

    private void Load(Microsoft.Office.Interop.Excel._Worksheet worksheet, string name) {
      _listObjects.AddRange(ListObjectsLoad(worksheet, name));
      _namedRanges.AddRange(NamedRangesLoad(worksheet, name));
      _pivotTables.AddRange(PivotTablesLoad(worksheet, name));
    }

    public bool Contains(string name) {
     // The match is exact and case-sensitive. A prefix given at construction narrows what is
     // stored, but it does not make this a prefix test.
     return _listObjects.Contains(name) || _namedRanges.Contains(name) || _pivotTables.Contains(name);

    }

    /// <summary>
    /// These properties return the internal lists themselves, so whatever a caller adds or removes
    /// changes what Contains reports.
    /// </summary>
    public List<string> ListObjects { get { return _listObjects; } }

    public List<string> NamedRanges { get { return _namedRanges; } }

    public List<string> PivotTables { get { return _pivotTables; } }

    private static List<string> ListObjectsLoad(Excel._Worksheet worksheet, string name) {
      List<string> ret = new List<String>();
      string listObjectName;
      foreach (Excel.ListObject listObject in worksheet.ListObjects) {
        listObjectName = listObject.Name;
        // An empty prefix keeps every name. Otherwise the comparison is ordinal and
        // case-sensitive: prefix "Rpt" keeps "Rpt_Sales" but not "rpt_Sales". A name shorter than
        // the prefix, such as "Rp", is rejected by the length test before Substring could throw.
        if (name.Equals(String.Empty) || (listObjectName.Length >= name.Length && listObjectName.Substring(0, name.Length).Equals(name))) {
          ret.Add(listObjectName);
        }
      }
      return ret;
    }

    private static List<string> NamedRangesLoad(Excel._Worksheet worksheet, string name) {
      List<string> ret = new List<string>();
      string fullName, Name;
      foreach (Excel.Name namedRange in worksheet.Names) {
        fullName = namedRange.Name;
        // Sheet-level names arrive as "Sheet1!Total", and only the text after the first '!' is
        // kept and matched against the prefix. A name without '!' gives IndexOf -1, so
        // Substring(0) keeps it whole.
        Name = fullName.Substring(fullName.IndexOf('!') + 1);
        if (name.Equals(String.Empty) || (Name.Length >= name.Length && Name.Substring(0, name.Length).Equals(name))) {
            ret.Add(Name);
        }
      }
      return ret;
    }
    
    private static List<string> PivotTablesLoad(Excel._Worksheet worksheet, string name) {
      List<string> ret = new List<string>();
      // Passing Type.Missing as the index asks Excel for the whole collection rather than a single
      // pivot table.
      Excel.PivotTables pivotTables = (Excel.PivotTables)worksheet.PivotTables(Type.Missing);
      string pivotTableName;
      foreach (Excel.PivotTable pivotTable in pivotTables) {
        pivotTableName = pivotTable.Name;
        if (name.Equals(String.Empty) || (pivotTableName.Length >= name.Length && pivotTableName.Substring(0, name.Length).Equals(name))) {
            ret.Add(pivotTableName);
        }
      }
      pivotTables = null;
      return ret;
    }
  
  }
}
