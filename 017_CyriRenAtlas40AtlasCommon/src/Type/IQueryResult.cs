/*
 * Declares a tabular query result that is walked with a cursor. InitReader, Read, Next, MoveTo and
 * ReadMatchedValue position the cursor, and Index reports where it is. GetValue and GetStringValue
 * read values by field key. Columns and rows can be added or removed, and the result can be
 * sorted, filtered, or exported to XML or a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    /// <summary>
    /// Four ways to insert a query, with implicit values from zero to three in declaration order.
    /// </summary>
    public enum QueryInsertMethod
    {
        Formula,
        Rename,
        Overwrite,
        UseExisting
    }

    public interface IQueryResult
    {
        Query Query { get; }
        XmlDocument toXml();
        void Sort();
        object GetValue(string fieldKey);
        string GetStringValue(string fieldKey);
        string GetStringValue(string fieldKey, string format);
        string GetFieldFormatString(string fieldKey);
        bool Read();
        void Add(string fieldKey, object value);
        void Next();
        int Index { get; }
        void MoveTo(int index);
        void InitReader();
        int Count();        
        List<string> FieldKeys { get; }
        FieldOutputField GetField(string key);
        bool ContainsValue(string fieldKey, object value);
        void ReadMatchedValue(string fieldKey, object value);
        void AddColumn(FieldOutputField field);
        void AddColumn(Query query, FieldOutputField field);
        void RemoveColumn(string fieldKey);
        DataTable ToDataTable();
        void RemoveIndex(int index);
        void RemoveRange(int startIndex, int count);
        QueryResult FilterResult(Query query);
    }
}
