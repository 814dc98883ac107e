/*
 * Decides whether two client queries describe the same query by comparing their parts property by
 * property, walking down from the client query to its union query, master queries, server queries,
 * data sources, filters and output fields. IsSameQuery runs a list of difference tests and reports
 * equality only when none of them finds a difference, while each lower helper returns true for
 * "same". Collections are compared pairwise in position order, so equal items in a different order
 * count as different. Counts are compared alongside each Zip because Zip stops at the shorter
 * sequence and would otherwise ignore extra items. Every method is static and no state is shared.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    /// <summary>
    /// Comparer class to compare queries
    /// </summary>
    /// <remarks>Do not use Linq.Equal, Linq.Intersect etc because they use the objects IEquatable.Equals method
    /// and that isn't per property comparison</remarks>
    public class QueryComparer
    {
        public static bool IsSameQuery(global::CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ClientQuery left, global::CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ClientQuery right)
        {
            // Two null queries count as the same and exactly one null counts as different, so the
            // tests below only ever receive two non-null queries.
            if (left == null && right != null)
            {
                return false;
            }
            if (left != null && right == null)
            {
                return false;
            }
            if (left == null)
            {
                return true;
            }

            // Each entry returns true when it finds a difference between the two queries.
            var testList = new List<System.Func<ClientQuery, ClientQuery, bool>> 
            {
                (a, b) =>   a.GetPresentationType() != b.GetPresentationType(),
                (a, b) =>   IsDifferentLookups(a, b),
                (a, b) =>   !(a.ContentControlTitle ?? string.Empty).Equals(b.ContentControlTitle ?? string.Empty),
                (a, b) =>   a.GetPresentationType() != b.GetPresentationType(),
                (a, b) =>   !IsSameUnionQuery(a.UnionQuery, b.UnionQuery),
                (a, b) =>   !a.ContextQueries.Count.Equals(b.ContextQueries.Count),
                (a, b) =>   !a.ContextQueries.Select(aa => aa.Project.Name).SequenceEqual(b.ContextQueries.Select(bb => bb.Project.Name))
            };
            // All stops at the first test that returns true, so later and costlier tests, such as
            // the union query walk, run only when the earlier ones find no difference. Example:
            // titles "Sales" and null make the title test return true, and the result is false.
            return testList.All(testDiff => testDiff(left, right).Equals(false));
            
        }

        private static bool IsDifferentLookups(ClientQuery query1, ClientQuery query2)
        {

            // Unless both queries use the lookup presentation, no lookup difference is reported
            // here; a mismatch in presentation type is caught by the separate type test.
            if (query1.GetPresentationType() != typeof(LookupPresentation) ||
                query2.GetPresentationType() != typeof(LookupPresentation))
                return false;

            if (query1.Lookup.Columns.Count != query2.Lookup.Columns.Count)
                return true;

            // Columns are paired by position after the count check, so [Id, Name] against [Name,
            // Id] is a difference even though the same columns appear.
            var pairedColumns = query1.Lookup.Columns.Zip(query2.Lookup.Columns, (c1, c2) => new { c1, c2 });
            return pairedColumns.Any(p =>
                {
                    var a = p.c1;
                    var b = p.c2;
                    // A null label is treated as an empty string; visibility, name and return
                    // location must match exactly.
                    return !(a.IsVisible == b.IsVisible &&
                             (a.Label ?? "").Equals(b.Label ?? "") &&
                             a.Name.Equals(b.Name) &&
                             a.LookupReturnLocation.Equals(b.LookupReturnLocation));
                }
                );
        }
        static private bool IsSameUnionQuery(UnionQuery left, UnionQuery right)
        {
            // The union column count and the number of master queries must match before the
            // master queries are compared pairwise in order.
            if (left.Columns.Count.Equals(right.Columns.Count) &&
                left.MasterQueries.Count().Equals(right.MasterQueries.Count()))
            {
               // Only the union column counts are compared, not the columns themselves; the master
               // queries are walked pair by pair.
               return left.MasterQueries.Zip(right.MasterQueries, (a, b) => new { a, b })
                                        .All(pair => IsSameMasterQueries(pair.a, pair.b));
            }
            return false;
        }
        static private bool IsSameMasterQueries(IMasterQuery left, IMasterQuery right)
        {
            // Server queries are zipped only when their counts match; otherwise this part is false
            // at once.
            var tb = left.ServerQueries.Count.Equals(right.ServerQueries.Count) ?
                     left.ServerQueries.Zip(right.ServerQueries, (sleft, sright) => new { sleft, sright })
                                       .All(pair => IsSameServerQueries(pair.sleft, pair.sright) )
                        :
                     false;
            var ta = left.Columns.Count.Equals(right.Columns.Count);
            // All three checks are evaluated before they are combined, so the relations are
            // compared even when the server queries already differ.
            var td = IsSameRelations(left, right);

            return tb && ta && td;



        }

        private static bool IsSameRelations(IMasterQuery left, IMasterQuery right)
        {
            var countEqual  = left.ServerQueryRelations.Count.Equals(right.ServerQueryRelations.Count);
            // Zip here compares only the overlapping prefix when the relation counts differ, but
            // the result is still false then because countEqual is combined with it.
            var fieldsEqual = left.ServerQueryRelations.Zip(right.ServerQueryRelations, (s1, s2) => new { rleft = s1, rright = s2 })
                                         .All(pair =>
                                                {
                                                    var r1 = pair.rleft;
                                                    var r2 = pair.rright;

                                                    var primaryFields = r1.PrimaryKeyRelation;
                                                    var primaryFields2 = r2.PrimaryKeyRelation;

                                                    var foreignFields = r1.ForeignKeyRelation;
                                                    var foreignFields2 = r2.ForeignKeyRelation;

                                                    // A relation pair matches only when join mode, both
                                                    // server query indexes, the primary key field keys
                                                    // in order and then the foreign key field keys in
                                                    // order all match; any failed step falls through to
                                                    // false.
                                                    if (r1.JoinMode.Equals(r2.JoinMode) &&
                                                        r1.PrimaryServerQueryIndex.Equals(r2.PrimaryServerQueryIndex) &&
                                                        r1.SecondaryServerQueryIndex.Equals(r2.SecondaryServerQueryIndex) &&
                                                        primaryFields.Count.Equals(primaryFields2.Count))
                                                    {
                                                        if (primaryFields.Select(field => field.Key)
                                                            .Zip(primaryFields2.Select(field => field.Key), (key1, key2) => new { k1= key1, k2=key2})
                                                            .All(fieldPair => fieldPair.k1.Equals(fieldPair.k2)))
                                                        {
                                                            if (foreignFields.Count.Equals(foreignFields2.Count))
                                                            {
                                                               return foreignFields.Select(field => field.Key)
                                                                   .Zip(foreignFields2.Select(field => field.Key), (key1, key2) => new { k1= key1, k2=key2})
                                                                   .All(fieldPair => fieldPair.k1.Equals(fieldPair.k2));
                                                            }
                                                        }
                                                        
                                                    }
                                                    return false;
                                    });
            return countEqual && fieldsEqual; 
        }

        static bool IsSameServerQueries(IServerQuery left, IServerQuery right)
        {
            // When the left query has a RefersTo, the right one must have one too and the two must
            // be equal; when the left has none, only the data connection names are compared and
            // the right's RefersTo is not looked at.
            var falsifyDataConnectionEquality = new System.Func<bool>(() => !(left.HasRefersTo()) ? left.DataConnection.Name.Equals(right.DataConnection.Name)
                                                                        :
                                                                        (right.HasRefersTo() && left.GetRefersTo().Equals(right.GetRefersTo()))
                );
            // Data sources must have equal counts and then match pairwise by position.
            var haveSameFields = left.DataSourcesList.Count.Equals(right.DataSourcesList.Count) 
                                && left.DataSourcesList.Zip(right.DataSourcesList, (dsLeft, dsRight) => new { dsLeft, dsRight})
                                                       .All(pair => IsSameDataSources(pair.dsLeft, pair.dsRight));
            return  (falsifyDataConnectionEquality() && haveSameFields);

        }

        static bool IsSameDataSources(DataSource left, DataSource right)
        {
            // The && short-circuits, so filters and output fields are compared only after the keys
            // match.
            return left.Key.Equals(right.Key) && IsSameFilters(left, right) && IsSameOutputFields(left, right);
        }

        static bool IsSameFilters(DataSource left, DataSource right)
        {
            if (!left.RangeFields.Count.Equals(right.RangeFields.Count))
                return false;

            // Cast throws InvalidCastException if a range field value is not a FieldString. Pairs
            // follow the Values enumeration order of each collection.
            var filterfields1 = left.RangeFields.Values.Cast<FieldString>();
            var filterfields2 = right.RangeFields.Values.Cast<FieldString>();

            return filterfields1.Zip(filterfields2, (a, b) => new { a, b })
                                .All(pair =>
                                {
                                    #region "closure"
                                    // A filter pair matches by plain value when the left has no
                                    // RefersTo, with null treated as empty, so null against ""
                                    // matches; otherwise both must have equal RefersTo values.
                                    System.Func<bool> falsifyRefersToEquality = new System.Func<bool>(() =>

                                         (!pair.a.HasRefersTo() && (pair.a.Value ?? "").Equals(pair.b.Value ?? ""))
                                                 ||
                                         (pair.a.HasRefersTo() &&
                                         pair.b.HasRefersTo() &&
                                         pair.a.GetRefersTo().Equals(pair.b.GetRefersTo())));
                                    
                                    #endregion

                                    // The key is checked first, so the value test runs only for
                                    // fields with the same key.
                                    return pair.a.Key.Equals(pair.b.Key) && falsifyRefersToEquality();
                                });
        
        }

        static bool IsSameOutputFields(DataSource left, DataSource right)
        {
            // After the count check, output fields are paired by position and must agree on key,
            // aggregation, sort order and invert.
            if (!left.OutputFields.Count.Equals(right.OutputFields.Count))
                return false;
            var outputFields = left.OutputFields.Values.Zip(right.OutputFields.Values, (a, b) => new { a, b });
            return outputFields.All(pair =>
                        pair.a.Key.Equals(pair.b.Key) && pair.a.Aggregation.Equals(pair.b.Aggregation) &&
                        pair.a.SortOrder.Equals(pair.b.SortOrder) && pair.a.Invert.Equals(pair.b.Invert));
        }
    }


}
