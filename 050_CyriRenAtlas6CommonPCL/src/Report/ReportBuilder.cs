using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report
{
	/// <summary>
	/// Builds a row tree from the query result, with a shared column tree that the row nodes point
	/// into, and rolls value totals up the row tree.
	/// </summary>
	public class ReportBuilder
	{
		public static ReportBuilder Create(PresentationLayer.Query.ClientQuery query)
		{
			return new ReportBuilder();
		}

		public ColumnGroup[] GroupByColumns = new ColumnGroup[0];
		public ColumnGroup[] SideColumns = new ColumnGroup[0];
		public ColumnGroup[] TopColumns = new ColumnGroup[0];
		public ValueColumnGroup[] ValueColumns = new ValueColumnGroup[0];

		// Output tree root nodes
		public Node ColumnRoot { get; set; }
		public Node RowRoot { get; set; }

		public PresentationLayer.Query.ClientQuery ClientQuery { get; set; }
		public IQueryResult QueryResult { get; private set; }
		public List<BuilderColumnInfo> DataColumns { get; set; }

		public void BuildTree(PresentationLayer.Query.ClientQuery query, IQueryResult queryResult)
		{
			ClientQuery = query;
			QueryResult = queryResult;

			// Get the appropriate report type depending on presentation type
			ReportType reportType = ReportType.Create(ClientQuery);

			// Map of offsets from result colums to column data
			Dictionary<Query.Column, string> columnQueryResultIndexLookup = ClientQuery.UnionQuery.Columns.Zip(QueryResult.ColumnNames, (column, dataIndex) => new { column, dataIndex }).ToDictionary(zip => zip.column, zip => zip.dataIndex);

			// Each report column takes its result column name by matching its Column to the query
			// column at the same position in the result, so the lookup throws if a report column
			// has no query column.
			List<BuilderColumnInfo> dataColumns = reportType.GetReport(ClientQuery).GetAllColumns().Select(item => new BuilderColumnInfo { ReportColumn = item, ResultColumnName = columnQueryResultIndexLookup[item.Column] }).ToList();

			// When several report columns share one Column, only the first keeps its index into
			// dataColumns, which is also its index into each data row.
			Dictionary<Column, int> reportColumnToRowIndexLookup = dataColumns.GroupBy(column => column.ReportColumn.Column).Select(grouping => grouping.First()).ToDictionary(column => column.ReportColumn.Column, dataColumns.IndexOf);

			ColumnGroup[] groupByColumns = reportType.GetReport(ClientQuery).Groups.SelectMany(reportGroup => reportGroup.HeaderColumns).Select(c => new ColumnGroup(c, reportColumnToRowIndexLookup[c.Column])).ToArray();

			ColumnGroup[] sideColumns, topColumns;
			ValueColumnGroup[] valueColumns;

			reportType.GetColumnGroups(ClientQuery, reportColumnToRowIndexLookup, out sideColumns, out topColumns, out valueColumns);

			GroupByColumns = groupByColumns;
			// GroupType is set here and again in Build, so Build gives the same types when the
			// arrays are assigned directly.
			foreach (ColumnGroup group in GroupByColumns.ToList())
			{
				group.GroupType = GroupType.Row;
			}

			SideColumns = sideColumns;
			foreach (ColumnGroup group in SideColumns.ToList())
			{
				group.GroupType = GroupType.Side;
			}

			TopColumns = topColumns;
			foreach (ColumnGroup group in TopColumns.ToList())
			{
				group.GroupType = GroupType.Top;
			}

			ValueColumns = valueColumns;

			DataColumns = dataColumns.ToList();

			Build();
		}

		private void Build()
		{
			// Every data row is read with the columns in DataColumns order, so a ColumnGroup index
			// refers to a position in this list.
			List<string> groupColumns = DataColumns.Select(c => c.ResultColumnName).ToList();

			foreach (ColumnGroup columnGroup in GroupByColumns)
			{
				columnGroup.GroupType = GroupType.Row;
			}

			foreach (ColumnGroup column in TopColumns)
			{
				column.GroupType = GroupType.Top;
			}

			foreach (ColumnGroup column in SideColumns)
			{
				column.GroupType = GroupType.Side;
			}

			//Get columns for inside the Columns tree
			ColumnGroup[] combineColumns = SideColumns.Concat(TopColumns).ToArray();

			//Build input nodes
			Node rowRoot = new Node();
			Node columnRoot = new Node();

			//Build row node tree
			foreach (Node rowNode in BuildRowNode(QueryResult.EnumerateResult(groupColumns).ToArray(), rowRoot, GroupByColumns))
			{
				// Each leaf of the row grouping holds its own rows, which are then split by the
				// side and top columns.
				BuildNode(rowNode.DataRows, rowNode, columnRoot, combineColumns);
			}

			//Build cell nodes in row nodes
			AggregateNodes(rowRoot);

			//Set Member to result
			RowRoot = rowRoot;
			ColumnRoot = columnRoot;
			RowRoot.ColumnNode = ColumnRoot;
		}

		/// <summary>
		/// Depth first, so each child has its totals before they are merged into the parent; a
		/// value a parent lacks is copied from the child.
		/// </summary>
		private void AggregateNodes(Node node)
		{
			if (node.Children.Any())
			{
				foreach (Node child in node.Children)
				{
					AggregateNodes(child);

					//Aggregate all child values at parent. Missing values assigned wholesale.
					foreach (var childValue in child.Values)
					{
						ValueResult parentValueResult;
						if (node.Values.TryGetValue(childValue.Key, out parentValueResult))
						{
							parentValueResult = parentValueResult.Aggregate(childValue.Value);
						}
						else
						{
							parentValueResult = new ValueResult(childValue.Value);
						}

						node.Values[childValue.Key] = parentValueResult;
					}
				}
			}
		}
		
		/// <summary>
		/// Lazy iterator: nodes are created and rows grouped only as the caller enumerates, so the
		/// results must be consumed for the tree to exist.
		/// </summary>
		private IEnumerable<Node> BuildRowNode(IEnumerable<IList<object>> dataRows, Node parent, ColumnGroup[] columns, int depth = 0)
		{
			if (depth < columns.Length)
			{
				ColumnGroup column = columns[depth];
				foreach (var group in column.GroupData(dataRows))
				{
					//Create row  node for group
					object key = group.Key;
					Node childRowNode = new Node(key);
					parent.AddChild(childRowNode);

					//Recursion
					foreach (Node node in BuildRowNode(group, childRowNode, columns, depth + 1))
					{
						yield return node;
					}
				}
			}
			else
			{
				// Leaf level: with no group columns, the root itself is returned and holds all
				// rows.
				parent.DataRows = dataRows.ToArray();
				parent.NumRows = parent.DataRows.Count;

				// Set active node to our leaf and return
				yield return parent;
			}
		}

		private void BuildNode(IEnumerable<IList<object>> dataRows, Node parentRowNode, Node parentColumnNode, ColumnGroup[] columns, int depth = 0)
		{
			if (depth < columns.Length)
			{
				ColumnGroup column = columns[depth];

				bool isTopLevel = column.GroupType == GroupType.Top;

				//Check if this is the last column
				bool lastColumn = depth == columns.Length - 1;

				foreach (var group in column.GroupData(dataRows))
				{
					//Create node for group
					object key = group.Key;
					Node childRowNode = new Node(key);

					//Add child to parent node
					parentRowNode.AddChild(childRowNode);

					//Column node may be the same as the parent depending on whether this is a top level column
					Node currentColumnNode = parentColumnNode;
					
					// Row nodes with the same top key at the same column node share one column
					// node, which is reused through FindChild.
					if (isTopLevel)
					{
						//For top level columns create a column node
						currentColumnNode = parentColumnNode.FindChild(key);
						if (currentColumnNode == null)
						{
							currentColumnNode = new Node(key);
							parentColumnNode.AddChild(currentColumnNode);
						}

						childRowNode.ColumnNode = currentColumnNode;
					}

					if (lastColumn)
					{
						//Recursively find last children
						BuildNode(group, childRowNode, currentColumnNode, columns, depth + 1);

						//Aggregate any Value columns at the lowest level to the parent column
						foreach (ValueColumnGroup valueColumn in ValueColumns)
						{
							ValueResult valueResult = AggregateLeafNode(childRowNode, valueColumn);

							//Add value to row
							childRowNode.Values[valueColumn] = valueResult;

							//Initialize value to column (we can't add it here since we don't know until the end of row tree recursion what the correct row count is)
							if (!currentColumnNode.Values.ContainsKey(valueColumn))
							{
								currentColumnNode.Values.Add(valueColumn, new ValueResult());
							}
						}
					}
					else
					{
						BuildNode(group, childRowNode, currentColumnNode, columns, depth + 1);
					}
				}
			}
			else
			{
				parentRowNode.DataRows = dataRows.ToArray();
				parentRowNode.NumRows = parentRowNode.DataRows.Count;

				//Add the row count here.
				parentColumnNode.NumRows += parentRowNode.NumRows;

				// With no side or top columns, values are aggregated at the row leaf itself
				if (columns.Length == 0 && parentRowNode.NumRows > 0)
				{
					foreach (ValueColumnGroup valueColumn in ValueColumns)
					{
						parentRowNode.Values[valueColumn] = AggregateLeafNode(parentRowNode, valueColumn);

						if (!parentColumnNode.Values.ContainsKey(valueColumn))
						{
							parentColumnNode.Values.Add(valueColumn, new ValueResult());
						}
					}
				}
			}
		}

		//This runs when all rows are in the tree
		private static ValueResult AggregateLeafNode(Node node, ValueColumnGroup valueColumn)
		{
			//aggregate datarows to calculate sum count min max for node using value selector
			decimal sum = valueColumn.GetValue(node.DataRows[0]), min = sum, max = sum, rowCount = node.DataRows.Count;
			for (int i = 1; i < rowCount; i++)
			{
				decimal value = valueColumn.GetValue(node.DataRows[i]);
				sum += value;
				min = min < value ? min : value;
				max = max > value ? max : value;
			}

			return new ValueResult(sum, rowCount, min, max);
		}
	}

	public static class Ext
	{
		/// <summary>
		/// Reads forward only, once per enumeration, and InitReader runs again each time it is
		/// enumerated.
		/// </summary>
		public static IEnumerable<object[]> EnumerateResult(this IQueryResult queryResult, List<string> columnNames)
		{
			//Use the defined query in generating a proper result set
			queryResult.InitReader();

			//Read until data ends
			while (queryResult.Read())
			{
				//Convert to a known data structure (array is most featureful)
				yield return columnNames.Select(queryResult.GetValue).ToArray();
			}
		}
	}
}
