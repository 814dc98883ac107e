/*
 * Decides whether two query definitions from the query wizard are equal by walking both object
 * graphs in step. The walk goes from the client query down through its queries, data sources,
 * fields, filters, relations, presentation, and style and upload settings. Most typed comparisons
 * check null-ness first, then compare scalar members with object.Equals, then recurse into
 * children, returning false at the first difference. Objects of the second graph are recorded in a
 * shared Processed list, so one reached again counts as equal instead of being compared twice.
 * Each failing typed comparison appends the type name of its second object to FalseCalls, giving a
 * trail from the innermost difference outward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// One instance holds state across calls: Processed and FalseCalls both grow with every
    /// comparison and are never cleared. An object of the second graph visited by an earlier call
    /// on the same instance therefore counts as equal without being compared again.
    /// </summary>
    public class QueryViewModelComparer
    {
        /// <summary>
        /// Holds the objects already visited from the second graph only, never from the first.
        /// List.Contains finds them using the elements' own Equals.
        /// </summary>
        private List<object> Processed { get; set; } = new List<object>();

        /// <summary>
        /// Public entry point. Checks run in the order below and stop at the first difference, so
        /// FalseCalls names only the branch that failed first.
        /// </summary>
        public bool AreEqual(NewClientQuery source, NewClientQuery other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            // Marking happens before the null checks, so a null "other" is added to Processed as
            // well. IsProcessed ignores null, so a later null "other" is still compared with its source.
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            // AreNullEqual has already passed, so a null source here means both sides are null,
            // and that pair counts as equal. The same two-step null pattern opens most methods
            // below.
            if (source == null) return TRUE(other);

            // Equals here is the static object.Equals: two nulls are equal, one null is unequal,
            // and otherwise the left value's Equals decides. So strings, enums and boxed numbers
            // compare by value.
            if (!Equals(source.Type, other.Type)) return FALSE(other);
            // The method group resolves to the NewQuery overload. Elements are paired by index, so
            // the same queries in a different order compare as unequal.
            if (!CompareCollection(source.Queries, other.Queries, AreEqual)) return FALSE(other);
            if (!CompareCollection(source.OutputFields, other.OutputFields, AreEqualOutputField)) return FALSE(other);

            if (!AreEqualContextQueries(source.ContextQueries, other.ContextQueries)) return FALSE(other);

            if (!AreEqualPresentation(source.Presentation, other.Presentation)) return FALSE(other);

            // Resolves to the QueryProperties overload, which also compares the properties'
            // MetaData.
            if (!AreEqual(source.Properties, other.Properties)) return FALSE(other);

            return TRUE(other);
        }

       

        /// <summary>
        /// Compares a single query: its scalar members, its connection, each data source tree in
        /// order, its relation and its properties.
        /// </summary>
        private bool AreEqual(NewQuery source, NewQuery other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Type, other.Type)) return FALSE(other);
            // A connection is equal when platform, cache flag and name match; no other member of
            // it is compared.
            if (!AreEqual(source.Connection, other.Connection)) return FALSE(other);
            if (!Equals(source.Title, other.Title)) return FALSE(other);

            if (!CompareCollection(source.DataSources, other.DataSources, AreEqual)) return FALSE(other);

            if (!AreEqual(source.Relation, other.Relation)) return FALSE(other);

            if (!Equals(source.Title, other.Title)) return FALSE(other);
            if (!Equals(source.Title, other.Title)) return FALSE(other);

            if (!AreEqual(source.Properties, other.Properties)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Only presence is compared here. Any two non-null caches count as equal, as do two null
        /// ones.
        /// </summary>
        private bool AreEqual(NewCache source, NewCache other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
                return TRUE(other);
        }

        private bool AreEqual(NewDataConnection source, NewDataConnection other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.DataPlatform, other.DataPlatform)) return FALSE(other);
            if (!Equals(source.IsCacheConnection, other.IsCacheConnection)) return FALSE(other);
            if (!Equals(source.Name, other.Name)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Recurses through ChildDataSources, so an entire data source tree is compared
        /// depth-first. Each child pair goes through the same Processed check before its members
        /// are read.
        /// </summary>
        private bool AreEqual(NewDataSource source, NewDataSource other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Name, other.Name)) return FALSE(other);
            if (!Equals(source.Label, other.Label)) return FALSE(other);
            if (!Equals(source.SystemLabel, other.SystemLabel)) return FALSE(other);
            if (!Equals(source.DisplayLabel, other.DisplayLabel)) return FALSE(other);
            if (!Equals(source.ParentFieldName, other.ParentFieldName)) return FALSE(other);
            if (!Equals(source.RelatedFieldName, other.RelatedFieldName)) return FALSE(other);

            if (!Equals(source.JoinMode, other.JoinMode)) return FALSE(other);
            if (!Equals(source.FetchMode, other.FetchMode)) return FALSE(other);
            if (!Equals(source.RefersTo, other.RefersTo)) return FALSE(other);

            // Fields in a data source are compared directly as NewField, without the runtime-type
            // dispatch used for output fields.
            if (!CompareCollection(source.Fields, other.Fields, AreEqualField)) return FALSE(other);
            if (!CompareCollection(source.Filters, other.Filters, AreEqualFilter)) return FALSE(other);

            if (!CompareCollection(source.ChildDataSources, other.ChildDataSources, AreEqual)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Dispatches on the runtime type of source only, and does not mark anything itself. For
        /// example, if source is a NewField and other is a CalculatedField, "other as NewField"
        /// gives null. AreEqualField then fails its null check, adding a null entry to FalseCalls
        /// before this level returns false.
        /// </summary>
        private bool AreEqualOutputField(IOutputField source, IOutputField other)
        {
            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (source is NewField) return AreEqualField((NewField)source, other as NewField);
            if (source is CalculatedField) return AreEqualCalculatedField((CalculatedField)source, other as CalculatedField);

            // A non-null output field of any type other than the two handled above is treated as
            // equal to any non-null other.
            return TRUE(other);
        }

        /// <summary>
        /// Reached only through AreEqualOutputField, so other may be null here when the two sides
        /// have different runtime types.
        /// </summary>
        private bool AreEqualCalculatedField(CalculatedField source, CalculatedField other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Type, other.Type)) return FALSE(other);
            if (!Equals(source.Name, other.Name)) return FALSE(other);
            if (!Equals(source.CustomLabel, other.CustomLabel)) return FALSE(other);

            // Checking null-ness here means a one-sided null fails at this level. FalseCalls then
            // gets this type's name instead of first getting a null entry from the nested call.
            if (!AreNullEqual(source.StyleProperties, other.StyleProperties)) return FALSE(other);
            if (!AreEqual(source.StyleProperties, other.StyleProperties)) return FALSE(other);

            // Context queries are compared only by null-ness and count; their contents are never
            // inspected.
            if (!AreEqualContextQueries(source.ContextQueries, other.ContextQueries)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares a plain field: three scalar members, then data, style and upload properties,
        /// each guarded by a null-ness check at this level.
        /// </summary>
        private bool AreEqualField(NewField source, NewField other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Name, other.Name)) return FALSE(other);
            if (!Equals(source.SystemLabel, other.SystemLabel)) return FALSE(other);
            if (!Equals(source.CustomLabel, other.CustomLabel)) return FALSE(other);

            if (!AreNullEqual(source.DataProperties, other.DataProperties)) return FALSE(other);
            if (!AreEqualDataFieldProperties(source.DataProperties, other.DataProperties)) return FALSE(other);

            if (!AreNullEqual(source.StyleProperties, other.StyleProperties)) return FALSE(other);
            if (!AreEqual(source.StyleProperties, other.StyleProperties)) return FALSE(other);

            if (!AreNullEqual(source.UploadProperties, other.UploadProperties)) return FALSE(other);
            // Upload properties can lead back to other fields through ParentField and ChildField.
            // The Processed list keeps this cycle from recursing without end, because a field
            // already visited returns true at once.
            if (!AreEqual(source.UploadProperties, other.UploadProperties)) return FALSE(other);

            if (!AreEqualContextQueries(source.ContextQueries, other.ContextQueries)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Covers the four data settings of a field: sort order, aggregation, date rounding and
        /// inversion.
        /// </summary>
        private bool AreEqualDataFieldProperties(DataFieldProperties source, DataFieldProperties other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.SortOrder, other.SortOrder)) return FALSE(other);
            if (!Equals(source.Aggregation, other.Aggregation)) return FALSE(other);
            if (!Equals(source.DateRounding, other.DateRounding)) return FALSE(other);
            if (!Equals(source.IsInvert, other.IsInvert)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// The filter's Criteria is compared with object.Equals, so its own Equals implementation
        /// decides whether two criteria match.
        /// </summary>
        private bool AreEqualFilter(NewFilter source, NewFilter other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Name, other.Name)) return FALSE(other);
            if (!Equals(source.Label, other.Label)) return FALSE(other);
            if (!Equals(source.Type, other.Type)) return FALSE(other);
            if (!Equals(source.Criteria, other.Criteria)) return FALSE(other);
            if (!Equals(source.IsPassThrough, other.IsPassThrough)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Reached only from AreEqualPresentation when the presentation is a formula.
        /// </summary>
        private bool AreEqual(NewFormula source, NewFormula other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Formula, other.Formula)) return FALSE(other);
            if (!Equals(source.NumDecimals, other.NumDecimals)) return FALSE(other);
            if (!Equals(source.ShowThousandsSeparator, other.ShowThousandsSeparator)) return FALSE(other);
            if (!Equals(source.InvertValue, other.InvertValue)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Field joins are compared pairwise by index, so the same joins listed in a different
        /// order are unequal.
        /// </summary>
        private bool AreEqual(NewRelation source, NewRelation other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.JoinMode, other.JoinMode)) return FALSE(other);
            if (!CompareCollection(source.FieldJoins, other.FieldJoins, AreEqual)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Each endpoint is compared only by its Name, plus SourceQueryIndex for the source side,
        /// not as a full field.
        /// </summary>
        private bool AreEqual(NewFieldJoin source, NewFieldJoin other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!AreNullEqual(source.SourceField, other.SourceField)) return FALSE(other);
            // TargetField is examined only in the else branch, that is, when SourceField is null
            // on both sides. When SourceField is present, TargetField does not take part in the
            // result.
            if (source.SourceField != null)
            {
                // Both SourceField values are non-null here, because the null-ness check above
                // passed and source's is not null.
                if (!Equals(source.SourceField.Name, other.SourceField.Name)) return FALSE(other);
                if (!Equals(source.SourceField.SourceQueryIndex, other.SourceField.SourceQueryIndex)) return FALSE(other);
            }
            else
            {
                if (!AreNullEqual(source.TargetField, other.TargetField)) return FALSE(other);
                if (source.TargetField != null)
                {
                    if (!Equals(source.TargetField.Name, other.TargetField.Name)) return FALSE(other);
                }
            }
            return TRUE(other);
        }

        /// <summary>
        /// A group total leads to a group, whose Column goes back through AreEqualOutputField. So
        /// style properties, group totals and fields can nest; Processed stops a repeated object
        /// from being compared twice.
        /// </summary>
        private bool AreEqual(NewReportGroupTotal source, NewReportGroupTotal other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.IsShowTotal, other.IsShowTotal)) return FALSE(other);

            if (!AreNullEqual(source.Group, other.Group)) return FALSE(other);
            if (!AreEqual(source.Group, other.Group)) return FALSE(other);

            return TRUE(other);
        }

        private bool AreEqual(NewReportGroup source, NewReportGroup other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!AreNullEqual(source.Column, other.Column)) return FALSE(other);
            // Column is an IOutputField, so this call dispatches on its runtime type like the
            // other output columns.
            if (!AreEqualOutputField(source.Column, other.Column)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares output columns and groups pairwise by index, then the layout and behaviour
        /// flags. IsShowHeaders is read from the report itself, while the other flags come from its
        /// Properties.
        /// </summary>
        private bool AreEqual(NewReport source, NewReport other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!CompareCollection(source.OutputColumns, other.OutputColumns, AreEqualOutputField)) return FALSE(other);
            if (!CompareCollection(source.Groups, other.Groups, AreEqual)) return FALSE(other);


            if (!Equals(source.Properties.Layout, other.Properties.Layout)) return FALSE(other);
            if (!Equals(source.Properties.IsInteractive, other.Properties.IsInteractive)) return FALSE(other);
            if (!Equals(source.IsShowHeaders, other.IsShowHeaders)) return FALSE(other);
            if (!Equals(source.Properties.IsRetainFullFormat, other.Properties.IsRetainFullFormat)) return FALSE(other);
            if (!Equals(source.Properties.IsRowInsert, other.Properties.IsRowInsert)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// A matrix is compared on its three column lists in turn: side, then top, then value. Its
        /// groups and layout flags come after.
        /// </summary>
        private bool AreEqual(NewMatrix source, NewMatrix other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!CompareCollection(source.SideColumns, other.SideColumns, AreEqualOutputField)) return FALSE(other);
            if (!CompareCollection(source.TopColumns, other.TopColumns, AreEqualOutputField)) return FALSE(other);
            if (!CompareCollection(source.ValueColumns, other.ValueColumns, AreEqualOutputField)) return FALSE(other);
            if (!CompareCollection(source.Groups, other.Groups, AreEqual)) return FALSE(other);

            if (!Equals(source.Properties.Layout, other.Properties.Layout)) return FALSE(other);
            if (!Equals(source.Properties.IsInteractive, other.Properties.IsInteractive)) return FALSE(other);
            if (!Equals(source.Properties.IsRetainFullFormat, other.Properties.IsRetainFullFormat)) return FALSE(other);
            if (!Equals(source.Properties.IsRowInsert, other.Properties.IsRowInsert)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// A lookup is equal when its column lists match element by element; nothing else on it is
        /// compared.
        /// </summary>
        private bool AreEqual(NewLookup source, NewLookup other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!CompareCollection(source.Columns, other.Columns, AreEqualOutputField)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Both axis column lists and the series type must match before the chart options are
        /// compared.
        /// </summary>
        private bool AreEqual(NewChart source, NewChart other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!CompareCollection(source.XAxisColumns, other.XAxisColumns, AreEqualOutputField)) return FALSE(other);
            if (!CompareCollection(source.YAxisColumns, other.YAxisColumns, AreEqualOutputField)) return FALSE(other);
            if (!Equals(source.SeriesType, other.SeriesType)) return FALSE(other);

            // Resolves to the NewChartOptions overload, which in turn compares the horizontal and
            // vertical axis styles.
            if (!AreEqual(source.ChartStyle, other.ChartStyle)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Compares the combine mode, then both axes, then orientation, legend, grid-line and theme
        /// settings.
        /// </summary>
        private bool AreEqual(NewChartOptions source, NewChartOptions other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.CombineMode, other.CombineMode)) return FALSE(other);

            if (!AreEqual(source.HorizontalAxis, other.HorizontalAxis)) return FALSE(other);
            if (!AreEqual(source.VerticalAxis, other.VerticalAxis)) return FALSE(other);

            if (!Equals(source.IsHorizontal, other.IsHorizontal)) return FALSE(other);

            if (!Equals(source.IsShowLegend, other.IsShowLegend)) return FALSE(other);
            if (!Equals(source.IsShowMajorLines, other.IsShowMajorLines)) return FALSE(other);
            if (!Equals(source.ThemeName, other.ThemeName)) return FALSE(other);
            // MajorLines goes through object.Equals, so its type's own Equals decides the result.
            if (!Equals(source.MajorLines, other.MajorLines)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// An axis style is compared on its label, label visibility, fit mode, format and title
        /// only.
        /// </summary>
        private bool AreEqual(ChartAxisStyleViewModel source, ChartAxisStyleViewModel other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.AxisLabel, other.AxisLabel)) return FALSE(other);
            if (!Equals(source.IsShowLabels, other.IsShowLabels)) return FALSE(other);
            if (!Equals(source.LabelFitMode, other.LabelFitMode)) return FALSE(other);
            if (!Equals(source.LabelFormat, other.LabelFormat)) return FALSE(other);
            if (!Equals(source.Title, other.Title)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Beyond the record settings, refresh behaviour and MetaData also take part.
        /// </summary>
        private bool AreEqual(QueryProperties source, QueryProperties other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            // If this flag differs, the comparison fails here before the limit below is read.
            if (!Equals(source.IsLimitRecord, other.IsLimitRecord)) return FALSE(other);

            // The record limit is compared only when limiting is on.
            // With IsLimitRecord false on both sides, differences in the limit are ignored.
            if (source.IsLimitRecord)
            {
                if (!Equals(source.RecordLimit, other.RecordLimit)) return FALSE(other);
            }
            if (!Equals(source.IsManualRefresh, other.IsManualRefresh)) return FALSE(other);
            if (!Equals(source.IsRefreshOnDocumentOpen, other.IsRefreshOnDocumentOpen)) return FALSE(other);
            if (!AreEqual(source.MetaData, other.MetaData)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Group totals are compared pairwise by index through the NewReportGroupTotal overload.
        /// Each one can reach further output fields through its group's column.
        /// </summary>
        private bool AreEqual(StyleFieldProperties source, StyleFieldProperties other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Format, other.Format)) return FALSE(other);
            if (!Equals(source.TotalAggregation, other.TotalAggregation)) return FALSE(other);
            if (!Equals(source.IsVisible, other.IsVisible)) return FALSE(other);
            if (!Equals(source.IsMatrixTotalRow, other.IsMatrixTotalRow)) return FALSE(other);
            if (!Equals(source.IsMatrixTotalColumn, other.IsMatrixTotalColumn)) return FALSE(other);
            if (!Equals(source.IsShowGrandTotal, other.IsShowGrandTotal)) return FALSE(other);
            if (!Equals(source.LookupReturnLocation, other.LookupReturnLocation)) return FALSE(other);

            if (!CompareCollection(source.GroupTotals, other.GroupTotals, AreEqual)) return FALSE(other);

            // Resolves to the ChartFieldStyle overload after the null-ness check at this level.
            if (!AreNullEqual(source.ChartStyle, other.ChartStyle)) return FALSE(other);
            if (!AreEqual(source.ChartStyle, other.ChartStyle)) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// The series style of a field is compared on its label, spline and series type, then its
        /// list of supported types.
        /// </summary>
        private bool AreEqual(ChartFieldStyle source, ChartFieldStyle other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.ShowLabel, other.ShowLabel)) return FALSE(other);
            if (!Equals(source.IsUseSpline, other.IsUseSpline)) return FALSE(other);
            if (!Equals(source.SeriesType, other.SeriesType)) return FALSE(other);

            if (!AreNullEqual(source.SupportedTypes, other.SupportedTypes)) return FALSE(other);
            // Supported types are compared in order with object.Equals on each element.
            if (!CompareCollection(source.SupportedTypes, other.SupportedTypes, (x, y) => Equals(x, y))) return FALSE(other);

            return TRUE(other);
        }

        /// <summary>
        /// Like AreEqualOutputField, this picks the overload from the runtime type of source alone
        /// and marks nothing itself. If other is a different presentation type, the cast gives null
        /// and the chosen overload returns false.
        /// </summary>
        private bool AreEqualPresentation(NewPresentationBase source, NewPresentationBase other)
        {
            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (source is NewReport) return AreEqual(source as NewReport, other as NewReport);
            if (source is NewMatrix) return AreEqual(source as NewMatrix, other as NewMatrix);
            if (source is NewLookup) return AreEqual(source as NewLookup, other as NewLookup);
            if (source is NewFormula) return AreEqual(source as NewFormula, other as NewFormula);
            if (source is NewChart) return AreEqual(source as NewChart, other as NewChart);
            if(source is NewCache) return AreEqual(source as NewCache, other as NewCache);

            // A non-null presentation of a type not listed above makes the comparison fail and
            // records other's type name.
            return FALSE(other); // none compared, should not even come to that point
        }

        /// <summary>
        /// Compares upload settings: scalar flags, then the linked parent and child fields, then
        /// the value list, metadata and the snippet's presence.
        /// </summary>
        private bool AreEqual(UploadFieldProperties source, UploadFieldProperties other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.IsUnique, other.IsUnique)) return FALSE(other);
            if (!Equals(source.IsMandatory, other.IsMandatory)) return FALSE(other);
            if (!Equals(source.IsSkipZero, other.IsSkipZero)) return FALSE(other);
            if (!Equals(source.XppMethodName, other.XppMethodName)) return FALSE(other);
            if (!Equals(source.NumberSequenceCondition, other.NumberSequenceCondition)) return FALSE(other);

            if (!AreNullEqual(source.ParentField, other.ParentField)) return FALSE(other);
            if (!AreEqualField(source.ParentField, other.ParentField)) return FALSE(other); // if navigating up, then this check is useless

            if (!AreNullEqual(source.ChildField, other.ChildField)) return FALSE(other);
            // The child field goes through the full field comparison, so its own upload properties
            // are compared in turn unless already visited.
            if (!AreEqualField(source.ChildField, other.ChildField)) return FALSE(other);

            if (!Equals(source.IsDisable, other.IsDisable)) return FALSE(other);
            if (!Equals(source.ValueType, other.ValueType)) return FALSE(other);
            if (!Equals(source.IsAutoIncrementDate, other.IsAutoIncrementDate)) return FALSE(other);
            if (!Equals(source.DatePeriodCount, other.DatePeriodCount)) return FALSE(other);
            if (!Equals(source.DatePeriod, other.DatePeriod)) return FALSE(other);

            if (!AreNullEqual(source.Values, other.Values)) return FALSE(other); // we are nulling it for fresh queries
            // List elements are matched by their Value member alone, and the null-conditional
            // access lets null elements compare without throwing. For example, two elements with
            // Value 5 match even if their other members differ.
            if (!CompareCollection(source.Values, other.Values, (x, y) => Equals(x?.Value, y?.Value))) return FALSE(other);

            if (!AreNullEqual(source.MetaData, other.MetaData)) return FALSE(other);
            if (!AreEqual(source.MetaData, other.MetaData)) return FALSE(other);

            if (!AreNullEqual(source.CalculationQuerySnippet, other.CalculationQuerySnippet)) return FALSE(other); // in the big query case

            return TRUE(other);
        }

        /// <summary>
        /// MetaData is compared on its instructions, external link and link label.
        /// </summary>
        private bool AreEqual(MetaDataViewModel source, MetaDataViewModel other)
        {
            // not because of circular references, now we mark also true - but it also could be faster
            if (IsProcessed(other)) return PROCESSED_TRUE(other);
            MarkProcessed(other);

            if (!AreNullEqual(source, other)) return FALSE(other);
            if (source == null) return TRUE(other);

            if (!Equals(source.Instructions, other.Instructions)) return FALSE(other);
            if (!Equals(source.ExternalLink, other.ExternalLink)) return FALSE(other);
            if (!Equals(source.ExternalLinkLabel, other.ExternalLinkLabel)) return FALSE(other);

            return TRUE(other);
        }

        // #DEBUG_COMPARER - convenient way to identify who failed
        private bool TRUE(object obj) { return true; }
        /// <summary>
        /// Collects the type name of other for each failing typed comparison, innermost first. For
        /// example, if one filter's Criteria differs, the order is NewFilter, NewDataSource,
        /// NewQuery, NewClientQuery. A failure where other was null adds a null entry.
        /// </summary>
        public List<string> FalseCalls { get; set; } = new List<string>();
        /// <summary>
        /// Records the failure before returning false, so every failing typed method leaves exactly
        /// one entry per level it passes through.
        /// </summary>
        private bool FALSE(object obj) { FalseCalls.Add(obj?.GetType().Name); return false; }

        /// <summary>
        /// Returned when other was seen before, so its pairing with the current source is never
        /// checked. For example, if two fields of other share one style object, the second field's
        /// style counts as equal whatever the source holds.
        /// </summary>
        private bool PROCESSED_TRUE(object obj) { return true; }

        /// <summary>
        /// Null never counts as processed, so null arguments always continue to the null-ness
        /// checks. The lookup is a linear scan of the list.
        /// </summary>
        private bool IsProcessed(object obj) { return obj != null && Processed.Contains(obj); }
        /// <summary>
        /// Adds without a duplicate check. Callers always check IsProcessed first, so only null can
        /// be added more than once.
        /// </summary>
        private void MarkProcessed(object obj) { Processed.Add(obj); }



        /// <summary>
        /// Static and does not touch FalseCalls. A failure inside a collection is recorded by the
        /// element comparison and then by the calling method.
        /// </summary>
        private static bool CompareCollection<T>(IList<T> a, IList<T> b, Func<T, T, bool> compare)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            // Equal counts are required because Zip stops at the shorter list. Without this check,
            // [A] and [A, B] would compare as equal.
            if (!Equals(a.Count, b.Count)) return false;
            // Zip is lazy and All stops at the first false, so elements after the first mismatch
            // are never compared or marked as processed.
            return a.Zip(b, (x, y) => compare(x, y)).All(t => t);
        }

        /// <summary>
        /// Reports whether both values are null or both are non-null; their contents are not
        /// examined.
        /// </summary>
        private static bool AreNullEqual<T>(T a, T b) where T : class
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            return true;
        }

        /// <summary>
        /// Two context query lists are equal when both are null, or both are non-null with the same
        /// count. The element comparer always returns true.
        /// </summary>
        private static bool AreEqualContextQueries(List<Dataview> source, List<Dataview> target)
        {
            // default to true
            if (!AreNullEqual(source, target)) return false;
            if (!CompareCollection(source, target, (a, b) => true)) return false;
            return true;
        }
    }
}
