/*
 * Describes a report area on a worksheet, taken from either a named range or a pivot table. It
 * holds a report number, a name, the first and last row and column of the area, and the
 * ReportListObjects attached to it. The Excel objects and the bounds are NonSerialized, so binary
 * serialization keeps only _reportNo and _listObjects from this class. toXML writes everything,
 * including the bounds and the base type's drill-down criteria.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AIExcel {
  [Serializable]
  public class Report : AtlasCommonClient.Report.Report {
    [NonSerialized] private int _rowStart;
    [NonSerialized] private int _rowEnd;
    [NonSerialized] private int _colStart;
    [NonSerialized] private int _colEnd;
    private int _reportNo;
    [NonSerialized] private Microsoft.Office.Interop.Excel.Name _namedRange;
    private List<ReportListObject> _listObjects = new List<ReportListObject>();

    public Report() {}

    public Report(int reportNo, Microsoft.Office.Interop.Excel.Name namedRange) {
      _reportNo = reportNo;
      NameRange = namedRange;
    }

    public Report(int reportNo, Microsoft.Office.Interop.Excel.PivotTable pivotTable) {
      _reportNo = reportNo;
      _name = pivotTable.Name;
      // The body is guarded because reading TableRange1 from Excel can fail. In that case the
      // report still gets its number and name.
      try {
        Microsoft.Office.Interop.Excel.Range tableRange = (Microsoft.Office.Interop.Excel.Range)pivotTable.TableRange1;
        _rowStart = tableRange.Row;
        _colStart = tableRange.Column;
        // The end values are inclusive: a range starting at row 5 with 10 rows gives RowEnd 5 + 10
        // - 1 = 14.
        _rowEnd = _rowStart + tableRange.Rows.Count - 1;
        _colEnd = _colStart + tableRange.Columns.Count - 1;
      }
      catch {
        // Worksheet rows and columns are numbered from 1, so a RowStart or ColStart of 0 shows
        // that the pivot table's range could not be read.
        _rowStart = 0;
        _colStart = 0;
      }

    }

    public List<ReportListObject> ListObjects {
      get { return _listObjects; }
      set { _listObjects = value; }
    }

    public int RowStart { get { return _rowStart; } }

    public int RowEnd { get { return _rowEnd; } }

    public int ColStart { get { return _colStart; } }

    public int ColEnd { get { return _colEnd; } }

    public string Name {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// Assigning the name also takes the report's name and bounds from it.
    /// </summary>
    public Microsoft.Office.Interop.Excel.Name NameRange {
      get { return _namedRange; }
      private set {
        _namedRange = value;
        _name = ReportNameFromRange(value);
        // The bounds are copied as plain integers once, when the name is assigned; later moves or
        // resizes of the name in Excel do not reach this object.
        RefersTo(value.RefersToRange);
      }
    }

    /// <summary>
    /// Returns null when ThisAddIn.ValidRange rejects the name. Otherwise it returns the text after
    /// the first '!', so "Sheet1!Sales" gives "Sales", and a name with no '!' comes back whole.
    /// </summary>
    public static string ReportNameFromRange(Microsoft.Office.Interop.Excel.Name namedRange) {
      if (!ThisAddIn.ValidRange(namedRange)) {
        return null;
      }
	    return namedRange.Name.Substring(namedRange.Name.IndexOf('!') + 1);
	  }

    public int ReportNo { get { return _reportNo; } }

    private void RefersTo(Microsoft.Office.Interop.Excel.Range range) {
      _rowStart = range.Row;
      _rowEnd = range.Rows.Count + _rowStart - 1;
      _colStart = range.Column;
      _colEnd = range.Columns.Count + _colStart - 1;
    }

    /// <summary>
    /// Counts columns inclusively: ColStart 2 and ColEnd 4 give 3.
    /// </summary>
    public int Columns { get { return (ColEnd - ColStart) + 1; } }

    #region Serialize
    /// <summary>
    /// Builds a new document whose root Report element carries the scalar attributes. Under it sit
    /// a ReportListObjects element with one child per list object in list order, and a
    /// DataSourceFieldValues element with one Item per drill-down key.
    /// </summary>
    public System.Xml.XmlDocument toXML() {
      System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
      System.Xml.XmlElement xmlReport = xmlDoc.CreateElement("Report");
      xmlReport.SetAttribute("ReportNo", ReportNo.ToString());
      xmlReport.SetAttribute("Name", Name);
      xmlReport.SetAttribute("RowStart", RowStart.ToString());
      xmlReport.SetAttribute("ColStart", ColStart.ToString());
      xmlReport.SetAttribute("RowEnd", RowEnd.ToString());
      xmlReport.SetAttribute("ColEnd", ColEnd.ToString());
      xmlReport.SetAttribute("Nude", base.Nude.ToString());

      System.Xml.XmlElement xmlListObjects = xmlDoc.CreateElement("ReportListObjects");
      foreach (ReportListObject listObject in _listObjects) {
        // Each child element is created by the same xmlDoc it is appended to; XmlDocument refuses
        // nodes created by another document.
        xmlListObjects.AppendChild(listObject.toXML(xmlDoc));
      }
      xmlReport.AppendChild(xmlListObjects);

      System.Xml.XmlElement xmlDataSourceFieldValues = xmlDoc.CreateElement("DataSourceFieldValues");
      System.Xml.XmlElement xmlDataSourceFieldValuesItem;
      // Items follow the key order of _drillDownCriteria. Each Item holds one child per
      // DataSourceFieldValue stored under that key.
      foreach (string key in _drillDownCriteria.Keys) {
        xmlDataSourceFieldValuesItem = xmlDoc.CreateElement("Item");
        xmlDataSourceFieldValuesItem.SetAttribute("Key", key);
        xmlDataSourceFieldValues.AppendChild(xmlDataSourceFieldValuesItem);
        foreach (DataSourceFieldValue dataSourceFieldValue in _drillDownCriteria[key]) {
          xmlDataSourceFieldValuesItem.AppendChild(dataSourceFieldValue.toXML(xmlDoc));
        }
      }
      xmlReport.AppendChild(xmlDataSourceFieldValues);

      xmlDoc.AppendChild(xmlReport);

      return xmlDoc;
    }
    #endregion Serialize

  }
}
