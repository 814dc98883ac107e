/*
 * Declares one query field: its value as an object or a double, its id, key and data-source key,
 * formatting, custom binding key and attributes, and the aggregation, sort order and inversion
 * applied to it.
 */
using System;

using System.Collections.Generic;




namespace CyriRen.Atlas6.Common.PCL.Query

{
    public interface IField

    {

        object GetValue();



        object Value { get; set; }



        double Double { get; }



        int Id { get; set; }



        string DataSourceKey { get; }



        string Key { get; }



        string ToString(string format);



        string ToString(object value, string format);



        /// <summary>
        /// Aggregation.Custom and Aggregation.None share the value -1, so a field set to Custom
        /// reads back equal to None.
        /// </summary>
        Aggregation Aggregation { get; set; }



        SortOrder SortOrder { get; set; }



        bool Invert { get; set; }



        string Name { get; }



        Dictionary<string, string> Attributes { get; }



        /// <summary>



        /// Custom bind key for grouping columns, i.e. Object &amp; Transaction with the same name.



        /// </summary>



        string CustomKey { get; set; }



        string FormatString { get; }

    }





}
