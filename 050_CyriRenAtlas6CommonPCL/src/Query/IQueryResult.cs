/*
 * Declares the rows returned for a server query, with links to its master and union queries. A
 * cursor walks the rows through InitReader, Read, Next, Index and MoveTo, and values are read by
 * field key, either raw or formatted for a culture.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public interface IQueryResult
    {
        IServerQuery ServerQuery
        {
            get;
        }
        IMasterQuery MasterQuery
        {
            get;
            set;
        }
        IUnionQuery UnionQuery
        {
            get;
            set;
        }

        object GetValue(string fieldKey);
        /// <summary>
        /// The format defaults to an empty string, so callers may pass only the key and the
        /// culture; the culture is always required.
        /// </summary>
        string GetStringValue(string fieldKey, System.Globalization.CultureInfo cultureInfo, string format = "");
        bool Read();
        void Add(string fieldKey, object value);
        void Next();
        int Index { get; }
        void MoveTo(int index);
        void Clear();
        void InitReader();
        int Count();
        List<string> ColumnNames { get; }

        void AddColumn(FieldOutputField field);

        void RemoveIndex(int index);

        void RemoveRange(int startIndex, int count);
    }
}
