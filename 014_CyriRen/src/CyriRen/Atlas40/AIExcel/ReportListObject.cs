/*
 * Records one table (list object) or named range that belongs to a report. It holds a
 * caller-assigned object number, a Reference, the name, and the first and last row and column the
 * object covered when it was assigned. Either constructor goes through a property setter that
 * reads the Excel object at once to compute the bounds and name. toXML writes these for
 * Report.toXML. Only _name, _reference and _objectNo survive binary serialization.
 */
using System;
using CyriRen.Atlas40.AtlasCommonClient.Report;

namespace CyriRen.Atlas40.AIExcel {
  [Serializable]
  public class ReportListObject {
    [NonSerialized] private Microsoft.Office.Interop.Excel.ListObject _listObject;
    [NonSerialized] private Microsoft.Office.Interop.Excel.Name _nameRange;
    private string _name;
    private Reference _reference;
    [NonSerialized] private int _rowStart;
    [NonSerialized] private int _rowEnd;
    [NonSerialized] private int _colStart;
    [NonSerialized] private int _colEnd;
    private int _objectNo;

    public ReportListObject(int objectNo, Microsoft.Office.Interop.Excel.ListObject listObject, Reference reference) {
      // The setter runs first and reads listObject.Range immediately, so listObject must not be
      // null; ObjectNo and _reference are stored after it.
      ListObject = listObject;
      ObjectNo = objectNo;
      _reference = reference;
    }

    public ReportListObject(int objectNo, Microsoft.Office.Interop.Excel.Name nameRange, Reference reference) {
      NameRange = nameRange;
      ObjectNo = objectNo;
      _reference = reference;
    }

    public int RowStart { get { return _rowStart; } }

    public int RowEnd { get { return _rowEnd; } }

    public int ColStart { get { return _colStart; } }

    public int ColEnd { get { return _colEnd; } }

    public int ObjectNo {
      get { return _objectNo; }
      set { _objectNo = value; }
    }

    public string Name {
      // A sheet-level name such as "Sheet1!Data" gives "Data", and a table name without '!' is
      // returned unchanged; FullName keeps the prefix.
      get { if (!_name.IndexOf('!').Equals(-1)) {
              return _name.Substring(_name.IndexOf('!') + 1);
            }
            else {
              return _name;
            }
          }
    }

    public string FullName { get { return _name; } }

    public Microsoft.Office.Interop.Excel.ListObject ListObject {
      get { return _listObject; }
      set { 
        _listObject = value;
        // The table's Range includes its header row. A table whose header is on row 3, with 4 data
        // rows, has Rows.Count 5, so RowEnd is 3 + 5 - 1 = 7.
        _rowStart = _listObject.Range.Row;
        _rowEnd = _listObject.Range.Rows.Count + _rowStart - 1;
        _colStart = _listObject.Range.Column;
        _colEnd = _listObject.Range.Columns.Count + _colStart - 1;
        _name = _listObject.Name;
      }
    }

    /// <summary>
    /// Like ListObject, assigning the name captures its bounds and name at that moment.
    /// </summary>
    public Microsoft.Office.Interop.Excel.Name NameRange {
      get { return _nameRange; }
      private set {
        _nameRange = value;
        // Reading RefersToRange turns the name into the cells it points at now; the four bounds
        // below come from that single snapshot.
        Microsoft.Office.Interop.Excel.Range range = _nameRange.RefersToRange;
        _rowStart = range.Row;
        _rowEnd = range.Rows.Count + _rowStart - 1;
        _colStart = range.Column;
        _colEnd = range.Columns.Count + _colStart - 1;
        _name = _nameRange.Name;
      }
    }

    public Reference Reference { get { return _reference; } }

    #region Serialize
    internal System.Xml.XmlElement toXML(System.Xml.XmlDocument xmlDoc) {
      System.Xml.XmlElement xmlListObject = xmlDoc.CreateElement("ReportListObject");
      // The attribute gets Name, with any "Sheet!" prefix removed, not FullName, so the sheet
      // scope is not written.
      xmlListObject.SetAttribute("Name", Name);
      // Reference is written through its own ToString, so the attribute text is whatever that type
      // produces.
      xmlListObject.SetAttribute("Reference", (Reference.ToString()));
      xmlListObject.SetAttribute("ObjectNo", ObjectNo.ToString());
      xmlListObject.SetAttribute("RowStart", RowStart.ToString());
      xmlListObject.SetAttribute("ColStart", ColStart.ToString());
      xmlListObject.SetAttribute("RowEnd", RowEnd.ToString());
      xmlListObject.SetAttribute("ColEnd", ColEnd.ToString());
      return xmlListObject;
    }
    #endregion Serialize
  }
}
