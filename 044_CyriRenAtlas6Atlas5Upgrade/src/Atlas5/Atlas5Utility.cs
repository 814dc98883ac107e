/*
 * Reads Atlas5 objects stored as base64 or file binary data, and supplies regexes for formula
 * references and snapshot titles. DeserializeCustomXmlPart parses an XML document and hands an
 * AtlasBatch Data element to DeserializeBatch, or an /Atlas/Query element to DeserializeQuery.
 * Each deserializer resolves types through AtlasTypeBinder and casts with as, so data holding
 * another type yields null. EnumerateBatchTaskItems flattens a batch task tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas6.Atlas5Upgrade.Atlas5
{
    public class Atlas5Utility
    {
        // table name, field name, format
        public const string FieldNameKey = "FieldName";
        public const string TableNameKey = "TableName";
        public const string FormatKey = "FormatKey";
        public const string SortKey = "Sort";

        const string RegexTablePattern = @"\b[_0-9a-zA-Z]+\b";
        const string RegexFieldPattern = @"\b[_0-9a-zA-Z]+\b";
        const string RegexFormatPattern = @"\{[^{}]+\}";
        const string RegexFormulaPattern = @"((?<Op>[@%])(?:(?<TableName>{0})\.)?(?<FieldName>{1}(?:\[(?<ArrayIndex>\d+)\])?)(?<FormatKey>{2})?)";
        const string RegexPattern = @"(?<Sort>\basc\b|\bdesc\b)\(((?<Op>[@%])(?:(?<TableName>{0})\.)?(?<FieldName>{1}(?:\[(?<ArrayIndex>\d+)\])?)(?<FormatKey>{2})?)\)" + 
                                    @"|" +
                                    @"((?<Op>[@%])(?:(?<TableName>{0})\.)?(?<FieldName>{1}(?:\[(?<ArrayIndex>\d+)\])?)(?<FormatKey>{2})?)";
        /// <summary>
        /// Two alternatives: a reference wrapped in asc( ) or desc( ), captured as Sort, or a bare
        /// reference. A reference is @ or %, an optional Table. prefix, a field with optional [n]
        /// index and an optional {...} format. Example: "desc(%Orders.Total[2]{N2})" gives Sort
        /// desc, Op %, TableName Orders, FieldName Total[2], ArrayIndex 2, FormatKey {N2}.
        /// </summary>
        protected static string RegexMatchPattern = $@"((?<Sort>\basc\b|\bdesc\b)\(((?<Op>[@%])(?:(?<TableName>{RegexTablePattern})\.)?(?<FieldName>{RegexFieldPattern}(?:\[(?<ArrayIndex>\d+)\])?)(?<FormatKey>{RegexFormatPattern})?)\)" +
                @"|" +
                $@"((?<Op>[@%])(?:(?<TableName>{RegexTablePattern})\.)?(?<FieldName>{RegexFieldPattern}(?:\[(?<ArrayIndex>\d+)\])?)(?<FormatKey>{RegexFormatPattern})?))";
        
        public static readonly Regex TableFormulaRegex = new Regex(
            RegexMatchPattern, RegexOptions.Compiled);

        /// <summary>
        /// There is no catch here, so bad base64 or unreadable data throws to the caller.
        /// </summary>
        public static QueryImpl DeserializeQuery(XElement query)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(query.Value)))
            {
                var formatter = new BinaryFormatter { Binder = new AtlasTypeBinder() };
                return formatter.Deserialize(ms) as QueryImpl;
            }
        }

        /// <summary>
        /// Returns null when the title is not a snapshot name; matching ignores case. Example:
        /// "AtlasSnapShot_Shared_Sales_Table" gives Location Shared, Title Sales, Type Table, while
        /// "AtlasSnapShot_Local_Sales" gives Title Sales and an empty Type.
        /// </summary>
        public static SnapShotFormulaMatch IsSnapshotTitle(string title)
        {
            // ignore whitespace so that we can be flexible with line breaks
            var r = new Regex(@"^AtlasSnapShot_(?<Location>Local|Shared)_
(?:
(?<Title>.+?)_(?<Type>ReportSummary|ReportList|Balance|Table) |
(?<Title>.+?)
)\s*$", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

            var match = r.Match(title);
            if (match.Success)
            {
                return new SnapShotFormulaMatch(match.Groups["Location"].Value, match.Groups["Title"].Value,
                    match.Groups["Type"].Value);
            }
            return null;
        }
        
        [DebuggerStepThrough]
        public static QueryImpl LoadQuery(string fileName)
        {
            // A missing file, unreadable data or any other failure returns null instead of
            // throwing.
            try
            {
                var stream = File.OpenRead(fileName);

                var formatter = new BinaryFormatter { Binder = new AtlasTypeBinder() };

                return formatter.Deserialize(stream) as QueryImpl;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [DebuggerStepThrough]
        public static BatchTaskDetails DeserializeBatch(string base64)
        {
            // Bad base64 or undeserializable data returns null rather than throwing.
            try
            {
                using (var ms = new MemoryStream(Convert.FromBase64String(base64)))
                {
                    var formatter = new BinaryFormatter { Binder = new AtlasTypeBinder() };
                    return formatter.Deserialize(ms) as BatchTaskDetails;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk: the task comes first, then each subtask's whole subtree in
        /// order, by recursing through SelectMany.
        /// </summary>
        public static IEnumerable<Task> EnumerateBatchTaskItems(Task task)
        {
            yield return task;
            foreach (var child in task.SubTasks.SelectMany(EnumerateBatchTaskItems))
            {
                yield return child;
            }
        }

        public static object DeserializeCustomXmlPart(StreamReader reader, out string outputObjectName)
        {
            object obj = null;
            var xdoc = XDocument.Parse(reader.ReadToEnd());
            var xQuery = xdoc.XPathSelectElement("/Atlas/Query");
            var xBatch = xdoc.XPathSelectElement("/AtlasBatch");
            outputObjectName = string.Empty;
            // The batch element is checked first, so a document holding both is read as a batch;
            // the name stays empty when Data is absent or deserializes to null.
            if (xBatch != null)
            {
                var xData = xBatch.Element("Data");
                if (xData != null)
                {
                    var batch = DeserializeBatch(xData.Value);
                    obj = batch;
                    if (batch != null)
                        outputObjectName = batch.Title;
                }
            }
            else if (xQuery != null)
            {
                    var xOutputObjectName = xQuery.XPathSelectElement("/Atlas/Query/Output/OutputObject");
                    // The output name comes from the name attribute of Output/OutputObject under
                    // the query.
                    outputObjectName = xOutputObjectName.Attribute("name").Value;

                    obj = DeserializeQuery(xQuery);
                
            }
            return obj;
        }
    }
}
