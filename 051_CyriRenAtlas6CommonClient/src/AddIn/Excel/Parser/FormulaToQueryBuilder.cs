/*
 * Turns the argument lists of Atlas6 spreadsheet functions into ClientQuery objects: Atlas6Cache
 * calls fetch a saved query, Atlas6Lookup calls become lookup queries, and other calls with enough
 * arguments become single-value formula queries. Each builder passes its strings down a fixed
 * chain, in this order. Master queries are built per '|' segment. Inside each segment, data
 * sources are parsed first, then the output fields and filters that refer to them by position,
 * then the server relations and columns that refer to the resulting server queries and output
 * fields. Because later steps index lists filled by earlier ones, the call order inside
 * BuildMasterQueries and BuildServerQueries must be kept. Two injected callbacks supply entity
 * metadata for field types and project lookup for context queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
	/// <summary>
	/// Instance state is only the two callbacks; the regexes and code tables are static and shared
	/// by all instances.
	/// </summary>
	public class FormulaToQueryBuilder
	{
		/// <summary>
		/// Called with a connection name and a data source name. A null entity makes GetFieldType
		/// throw, and a null delegate fails on the first output field.
		/// </summary>
		private Func<string, string, Entity> GetEntity { get; set; }
		/// <summary>
		/// May be null, in which case BuildContextQueries returns an empty list without even
		/// validating the context argument.
		/// </summary>
		private readonly Func<string, Project> GetProject;

		/// <summary>
		/// The keys are also joined into FieldMethodCallRegex, so adding an entry here is what lets
		/// a new aggregation name be written as a wrapper such as Sum(...).
		/// </summary>
		private static readonly Dictionary<string, Aggregation> AggregationLookup = new Dictionary<string, Aggregation>
			(StringComparer.InvariantCultureIgnoreCase)
		{
			{"Sum", Aggregation.Sum},
			{"Count", Aggregation.Count},
			{"Average", Aggregation.Average},
			{"Minimum", Aggregation.Minimum},
			{"Maximum", Aggregation.Maximum}
		};

		/// <summary>
		/// First alternative: optional connection index, optional T/V/C type code, then a bracketed
		/// name, e.g. "1.T.[Orders]" gives connection 1, type T, name Orders. A bracketed name with
		/// no type code, such as "[Orders]", still takes this branch and is later treated as a
		/// cache. Second alternative: any text with no dot, e.g. "Sales", lands in the Cache group.
		/// Text like "1.Orders" matches neither and fails.
		/// </summary>
		public static readonly Regex DsRegex = new Regex(
			@"^(?:(?<ConnectionIndex>\d+)\.)?((?<DsType>[TVC])\.)?\[(?<DsName>.+)\]$|^(?<Cache>[^.]+)$",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// The parent index defaults to 0 when absent; '=' is a relation join and '~' a field join,
		/// and an optional '-' or '*' picks the fetch mode. "0.CustId=*1" gives parent 0, field
		/// CustId, relation join, fetch all, child 1; "CustId~2.Id" gives parent 0, field join,
		/// child 2, child field Id. Parent field names cannot contain '-', '=', '~' or '*'.
		/// </summary>
		public static readonly Regex TableJoinRegex = new Regex(
			@"^((?<ParentDsIndex>\d+)\.)?(?<ParentFieldName>[^-=~*]+)(?<Join>[=~])(?<Fetch>[-*])?(?<ChildDsIndex>\d+)(\.(?<ChildFieldName>.+))?$",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// With the aggregation keys spliced in, a token is a run of openers like "Sum(" or "asc(",
		/// plain field text without parentheses, and closers. Each ')' pops one opener capture
		/// through the balancing group, so a closer with no opener fails. "Sum(asc(1.Amount))"
		/// yields Agg Sum, Sort asc and Field "1.Amount". The only sort openers are "asc" and
		/// "desc".
		/// </summary>
		public static readonly Regex FieldMethodCallRegex = new Regex(string.Format(
				@"^((?<Op>(?<Func>(?<Agg>{0})|(?<Sort>asc|desc))\()|(?<Field>[^()]+)|(?<Cl-Op>\)))+(?!(Op))$",
				string.Join("|", AggregationLookup.Keys)),
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// Matched from the start: "2.Amount" gives DsIndex 2 and FieldName "Amount". "Order.Id"
		/// has no leading digits, so the whole text is the field name and callers default the index
		/// to 0.
		/// </summary>
		public static readonly Regex FieldRegex = new Regex(
			@"((?<DsIndex>\d+)\.)?(?<FieldName>.+)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// "0.3=1.0" means field 3 of server query 0 joins field 0 of server query 1 by relation;
		/// '~' would mean a field join.
		/// </summary>
		public static readonly Regex ServerRelationRegex = new Regex(
			@"(?<ParentServerIndex>\d+)\.(?<ParentFieldIndex>\d+)(?<Join>[=~])(?<ChildServerIndex>\d+)\.(?<ChildFieldIndex>\d+)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// A token wholly wrapped in parentheses is a calculation, e.g. "(A*2)" gives "A*2".
		/// Otherwise the first digit run is an output field index, e.g. "2".
		/// </summary>
		public static readonly Regex ColumnParserRegex = new Regex(
			@"^\((?<Calculation>.*)\)$|(?<FieldIndex>\d+)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// A digit run picks a master query by index, and "R" in any case asks for a rank column;
		/// the first match in the entry wins.
		/// </summary>
		public static readonly Regex UnionColumnParserRegex = new Regex(
			@"(?<MasterQueryIndex>\d+)|(?<Rank>R)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// "(Region=West)1" gives condition "Region=West" and location "1"; "2" alone gives no
		/// condition. The location is exactly one digit.
		/// </summary>
		public static readonly Regex ContextQueryConditionLocationRegex = new Regex(
			@"^(\((?<Condition>.+?)\))?(?<Location>\d)$",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// Case-insensitive like DsRegex, so "t.[Orders]" resolves to a table.
		/// </summary>
		private static readonly Dictionary<string, DataSourceType> DsCodeToDsTypeLookup = new Dictionary
			<string, DataSourceType>(StringComparer.InvariantCultureIgnoreCase)
		{
			{"T", DataSourceType.Table},
			{"V", DataSourceType.View},
			{"C", DataSourceType.Cache}
		};

		private static readonly Dictionary<string, DataSourceJoinMode> DsJoinCodeLookup = new Dictionary
			<string, DataSourceJoinMode>()
		{
			{"=", DataSourceJoinMode.Relation},
			{"~", DataSourceJoinMode.Field}
		};

		private static readonly Dictionary<string, DataSourceFetchMode> DsFetchCodeLookup = new Dictionary
			<string, DataSourceFetchMode>()
		{
			{"-", DataSourceFetchMode.FetchSingleRow},
			{"*", DataSourceFetchMode.FetchAll}
		};

		/// <summary>
		/// The fetch mode used when a join omits its '-' or '*' code: relation joins fetch a single
		/// row, field joins fetch all rows.
		/// </summary>
		private static readonly Dictionary<DataSourceJoinMode, DataSourceFetchMode> DefaultJoinFetchMode = new
			Dictionary<DataSourceJoinMode, DataSourceFetchMode>()
		{
			{DataSourceJoinMode.Relation, DataSourceFetchMode.FetchSingleRow},
			{DataSourceJoinMode.Field, DataSourceFetchMode.FetchAll}
		};

		private static readonly Dictionary<string, SortOrder> SortLookup = new Dictionary<string, SortOrder>(
			StringComparer.InvariantCultureIgnoreCase)
		{
			{"asc", SortOrder.Ascending},
			{"desc", SortOrder.Descending},
			{"ascending", SortOrder.Ascending},
			{"descending", SortOrder.Descending}
		};

		/// <summary>
		/// Only "1" and "2" are known; any other location digit makes the indexer in
		/// BuildContextQueries throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, SavedQueryLocation> ContextQueryLocationLookup = new
			Dictionary<string, SavedQueryLocation>()
		{
			{"1", SavedQueryLocation.PublicLoadReport},
			{"2", SavedQueryLocation.HomeSpace}
		};

		/// <summary>
		/// Strips one trailing parenthesized suffix, so "Sales(x)" gives "Sales". It is applied to
		/// the whole table segment before the comma split, so "A,B(x)" becomes "A,B".
		/// </summary>
		public static Regex CacheNameRegex = new Regex(
			@"^(.+?)\(.+?\)$");

		/// <summary>
		/// Neither callback is checked here; the field comments say what happens when one is null.
		/// </summary>
		public FormulaToQueryBuilder(Func<string, string, Entity> getEntity, Func<string, Project> getProject)
		{
			GetEntity = getEntity;
			GetProject = getProject;
		}

		/// <summary>
		/// Builds lazily and keeps only the first query produced, because the builder is an
		/// iterator; later calls in the formula are never built. Calls that produce nothing, such
		/// as a non-Atlas function with fewer than six arguments, are passed over. Null is returned
		/// when no call produces a query.
		/// </summary>
		public ClientQuery ParseFormula(string formula, Func<object, string> eval, Func<string, ClientQuery> getSavedQuery)
		{
			var qParser = new ExcelFormulaParser();
			var formulaArguments = qParser.ParseFormulaInOrder(formula);
			return BuildAtlasFormulaQuery(formulaArguments, eval, getSavedQuery).Select(pair => pair.Query).FirstOrDefault();
		}

		/// <summary>
		/// Iterator: nothing is parsed until the caller enumerates, so argument-count and parse
		/// exceptions surface during enumeration, one formula call at a time. Function names
		/// compare case-insensitively.
		/// </summary>
		public IEnumerable<FormulaQueryParseResult> BuildAtlasFormulaQuery(IEnumerable<IAtlasFormulaParseResult> parseResult,
																			Func<object, string> eval, Func<string, ClientQuery> getSavedQuery)
		{
			foreach (var formulaParseResult in parseResult)
			{
				var parameters = formulaParseResult.Formula.ExtractArguments().ToList();
				// Arguments starting with '=' are evaluated through eval, and anything else is
				// taken literally. Criteria arguments below bypass this and keep their raw text,
				// which BuildServerQueries later passes to SetRefersTo when it starts with '='.
				var resolve = new Func<string, string>(cell => cell.StartsWith("=") ? eval(cell) : cell);
				var functionName = formulaParseResult.Formula.FunctionName;
				if (functionName.Equals("Atlas6Cache", StringComparison.InvariantCultureIgnoreCase))
				{
					// Only the first argument is used, and the returned saved query is passed
					// through as is.
					var savedQueryName = resolve(parameters[0]);
					yield return new FormulaQueryParseResult(getSavedQuery(savedQueryName), formulaParseResult);
				}
				else if (functionName.Equals("Atlas6Lookup", StringComparison.InvariantCultureIgnoreCase))
				{
					// Nine fixed arguments are required; with fewer, the list indexer throws
					// ArgumentOutOfRangeException.
					var connections = resolve(parameters[0]);
					var tables = resolve(parameters[1]);
					var tableJoins = resolve(parameters[2]);
					var serverRelationJoins = resolve(parameters[3]);
					var outputFields = resolve(parameters[4]);
					var masterColumns = resolve(parameters[5]);
					var unionColumns = resolve(parameters[6]);
					var lookupColumnIndex = resolve(parameters[7]);
					var lookupValue = resolve(parameters[8]);

					var filters = "";
					var criteria = new List<string>();
					// The tenth argument lists the filter fields, and every argument after it is
					// one criterion, matched to the filters in order.
					if (parameters.Count > 9)
					{
						filters = resolve(parameters[9]);
						criteria.AddRange(parameters.Skip(10));
					}

					var query = BuildAtlasLookupQuery(connections,
						tables, tableJoins, serverRelationJoins, outputFields, masterColumns, unionColumns, filters,
						lookupColumnIndex, lookupValue, criteria);

					yield return new FormulaQueryParseResult(query, formulaParseResult);
				}
				else
				{
					// Any other function name is treated as a formula query; the parse result's
					// runtime type decides whether the call came through a UDF.
					var isUDFCall = formulaParseResult is UDFFormulaParseResult;
					// With fewer than six arguments the call yields nothing rather than failing.
					if (parameters.Count >= 6)
					{
						var connections = resolve(parameters[0]);
						var tables = resolve(parameters[1]);
						var tableJoins = resolve(parameters[2]);
						var outputFieldParams = resolve(parameters[3]);
						var formulaArg = resolve(parameters[4]);
						var contextParams = resolve(parameters[5]);

						var filters = "";
						var criteria = new List<string>();
						// The seventh argument lists the filter fields, and the remaining
						// arguments are criteria, taken unresolved.
						if (parameters.Count > 6)
						{
							filters = resolve(parameters[6]);
							criteria = parameters.Skip(7).ToList();
						}

						var query = BuildAtlasFormulaQuery(connections,
							tables, tableJoins, outputFieldParams, formulaArg, contextParams, filters, criteria);

						query.Formula.Style.InsertMethod = isUDFCall
							? FormulaInsertMethod.UDF
							: FormulaInsertMethod.Direct;

						yield return new FormulaQueryParseResult(query, formulaParseResult);
					}
				}
			}
		}

		/// <summary>
		/// Uses the formula variant of the union (no server relations or explicit columns), limits
		/// every server query to one record, attaches context queries and splits an option prefix
		/// off the formula text.
		/// </summary>
		public ClientQuery BuildAtlasFormulaQuery(string connectionList,
			string tableList, string relationList, string outputFieldsList,
			string formulaArg, string contextParam, string filterFieldsList, List<string> criteriaList)
		{
			var union = BuildFormulaUnionQuery(connectionList, tableList, relationList, outputFieldsList, filterFieldsList,
				criteriaList);

			foreach (var serverQuery in union.MasterQueries.SelectMany(master => master.ServerQueries))
			{
				serverQuery.RecordLimit = 1;
			}

			var contextQueries = BuildContextQueries(contextParam);

			// The pattern becomes "^(#(?<Options>[^#])#)?(?<Formula>.*)$", allowing exactly one
			// option character between '#' marks. "#i#Amount*2" gives option "i" and formula
			// "Amount*2" and sets inversion. "#ii#A" does not fit the prefix, so the whole text
			// stays the formula.
			var invertMatch = Regex.Match(formulaArg, string.Format(@"^({0}(?<Options>[^{0}]){0})?(?<Formula>.*)$", '#'));
			var invertGroup = invertMatch.Groups["Options"];
			var invert = false;
			if (invertGroup.Success)
			{
				var charArray = invertGroup.Value.ToCharArray();
				foreach (var c in charArray)
				{
					if (c == 'i')
						invert = true;
				}
			}
			var formula = invertMatch.Groups["Formula"].Value;
			// A leading apostrophe marks a string formula and anything else is numeric; the
			// apostrophe stays in the stored formula text.
			var query = ClientQuery.CreateFormula(formula.StartsWith("'") ? FormulaType.String : FormulaType.Number);
			query.UnionQuery = union;
			query.Formula.Formula = formula;
			query.Formula.Style.IsInvertSign = invert;
			query.ContextQueries.AddRange(contextQueries);

			return query;
		}

		/// <summary>
		/// Entries are separated by '?', and each entry is "condition and location|query name",
		/// e.g. "(Region=West)1|Sales?2|Budget". A malformed entry throws, but only when GetProject
		/// is set. Entries whose name resolves to no project are dropped silently.
		/// </summary>
		private List<Dataview> BuildContextQueries(string contextParam)
		{
			var contextQueries = new List<Dataview>();

			if (!string.IsNullOrEmpty(contextParam))
			{
				// make sure there is a project name resolving method
				// otherwise the context query won't be valued
				if (GetProject != null)
				{
					var rawContextQueries = contextParam.Split('?');
					foreach (var rawContextQuery in rawContextQueries)
					{
						var rawExpression = rawContextQuery.Split('|');
						if (rawExpression.Length != 2)
							throw new Exception(string.Format("Failed to parse context query's formula: '{0}'", rawContextQuery));

						var condition = rawExpression[0];
						var queryName = rawExpression[1];
						var match = ContextQueryConditionLocationRegex.Match(condition);
						if (!match.Success)
							throw new Exception(string.Format("Failed to parse context query's formula: '{0}'", rawContextQuery));

						var queryInfo = new AtlasSavedQuery()
						{
							Location = ContextQueryLocationLookup[match.Groups["Location"].Value],
							Name = queryName
						};

						// create a blank query
						var contextProject = GetProject(queryName);
						if (contextProject != null)
						{
							// context query is defined in one of linked projects
							// which is defined in the report
							var context = new Dataview(contextProject);
							// The Condition group's value is an empty string when the entry has no
							// parenthesized condition.
							context.Condition = match.Groups["Condition"].Value;
							context.QueryInfo = queryInfo;
							contextQueries.Add(context);
						}
					}
				}
			}

			return contextQueries;
		}

		/// <summary>
		/// Builds the full union with server relations, explicit master columns and union columns,
		/// then mirrors the union columns into the lookup's columns in the same order.
		/// lookupColumnIndex must be an integer string or int.Parse throws FormatException.
		/// </summary>
		public ClientQuery BuildAtlasLookupQuery(string connectionList,
			string tableList, string relationList, string serverRelationList, string outputFieldsList,
			string masterColumnsList, string unionColumnsList, string filterFieldsList, string lookupColumnIndex,
			string lookupValue, List<string> criteriaList)
		{
			var union = BuildUnionQuery(connectionList,
				tableList, relationList, outputFieldsList, serverRelationList, masterColumnsList, unionColumnsList,
				filterFieldsList, criteriaList);

			var query = ClientQuery.CreateLookup();
			query.UnionQuery = union;
			query.Lookup.Columns.AddRange(union.Columns.Select(ReportColumn.CreateReportColumn));
			query.Lookup.ReturnColumnIndex = int.Parse(lookupColumnIndex);
			query.Lookup.ReturnValue = lookupValue;

			return query;
		}

		/// <summary>
		/// Passes empty server relations and master columns, so each master's columns become every
		/// field of its server queries. The union's columns are all the masters' columns
		/// concatenated in master order.
		/// </summary>
		private UnionQuery BuildFormulaUnionQuery(string connection,
			string tables, string tableJoins, string outputFields,
			string filterFields, List<string> criteria)
		{
			var masterQueries = BuildMasterQueries(connection, tables, tableJoins, outputFields, "", "", filterFields,
				criteria);

			var columns = masterQueries.SelectMany(master => master.Columns).ToList();
			var union = new UnionQuery();
			union.MasterQueries.AddRange(masterQueries);
			union.Columns.AddRange(columns);

			return union;
		}

		/// <summary>
		/// One fieldIndex counter is shared by every non-rank entry, so the n-th master entry takes
		/// column n of whichever master it names. "0,R,1" gives column 0 of master 0, a rank
		/// column, then column 1 of master 1. An empty list splits into one empty entry, which
		/// matches neither group and throws.
		/// </summary>
		public UnionQuery BuildUnionQuery(string connection,
			string tables, string tableJoins, string outputFields, string serverRelations,
			string masterColumns, string unionColumns, string filterFields, List<string> criteria)
		{
			var masterQueries = BuildMasterQueries(connection, tables, tableJoins, outputFields, serverRelations,
				masterColumns, filterFields, criteria);

			var union = new UnionQuery();
			union.MasterQueries.AddRange(masterQueries);
			int fieldIndex = 0;
			foreach (var unionColumn in unionColumns.Split(','))
			{
				var regexMatch = UnionColumnParserRegex.Match(unionColumn);
				Column column;
				if (regexMatch.Groups["MasterQueryIndex"].Success)
				{
					var masterQueryIndex = int.Parse(regexMatch.Groups["MasterQueryIndex"].Value);
					column = masterQueries[masterQueryIndex].Columns[fieldIndex++];
				}
				else if (regexMatch.Groups["Rank"].Success)
				{
					column = Column.CreateRankColumn();
				}
				else
				{
					throw new Exception();
				}
				union.Columns.Add(column);
			}

			return union;
		}

		/// <summary>
		/// The number of '|' segments in tables decides how many master queries are built. Every
		/// other non-empty list is indexed by the same segment position, so it needs at least that
		/// many segments or the indexer throws. Connections are not split per master; all masters
		/// share the one list.
		/// </summary>
		public List<MasterQuery> BuildMasterQueries(string connection,
			string tables, string tableJoins, string outputFields, string serverRelations,
			string masterColumns, string filterFields, List<string> criteria)
		{
			var connectionParts = GetConnectionNames(connection);
			var tableParts = tables.Split('|');
			// An empty list yields no segments, and each master then falls back to "" below
			// instead of indexing.
			var tableJoinParts = tableJoins.Length == 0 ? new string[0] : tableJoins.Split('|');
			var outputFieldParts = outputFields.Length == 0 ? new string[0] : outputFields.Split('|');
			var serverRelationJoinParts = serverRelations.Length == 0 ? new string[0] : serverRelations.Split('|');
			var masterColumnParts = masterColumns.Length == 0 ? new string[0] : masterColumns.Split('|');

			int argStart = 0;
			var criteriaByMasterQuery = new List<List<string>>();
			string[] filter;
			if (string.IsNullOrEmpty(filterFields))
			{
				filter = new string[0];
			}
			else
			{
				filter = filterFields.Split('|');
				// Criteria arrive as one flat list and are dealt out by the number of non-empty
				// names in each filter segment. Filters "A,B|C" with criteria x, y, z give master
				// 0 [x, y] and master 1 [z]. Too few criteria throws; surplus criteria are ignored
				// here.
				foreach (var filterSegment in filter)
				{
					var filterCount = filterSegment.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Length;
					if (argStart + filterCount > criteria.Count)
						throw new Exception("Number of filters does not match number of criteria");
					criteriaByMasterQuery.Add(criteria.Skip(argStart).Take(filterCount).ToList());
					argStart += filterCount;
				}
			}

			var masterQueries = new List<MasterQuery>();

			for (int i = 0, l = tableParts.Length; i < l; i++)
			{
				var master = new MasterQuery(false);
				// criteriaByMasterQuery has one entry per filter segment whenever filters were
				// given, so both lists share master positions.
				var masterCriteria = criteriaByMasterQuery.Any() ? criteriaByMasterQuery[i] : new List<string>();
				var masterTableJoins = tableJoinParts.Any() ? tableJoinParts[i] : "";
				var masterTables = tableParts[i];
				var masterOutputFields = outputFieldParts.Any() ? outputFieldParts[i] : "";
				var masterFilterFields = filter.Any() ? filter[i] : "";
				var masterServerRelationJoins = serverRelationJoinParts.Any() ? serverRelationJoinParts[i] : "";
				var masterColumn = masterColumnParts.Any() ? masterColumnParts[i] : "";

				List<ServerQuery> serverQueryLookupByFieldIndex;
				List<FieldOutputField> outputFieldsByMasterQuery;
				// The out lists are parallel: entry k of serverQueryLookupByFieldIndex is the
				// server query that owns output field k.
				foreach (var serverQuery in BuildServerQueries(masterTables, masterTableJoins, connectionParts,
					masterOutputFields, masterFilterFields, masterCriteria,
					out serverQueryLookupByFieldIndex, out outputFieldsByMasterQuery))
				{
					master.AddServerQuery(serverQuery);
				}

				// Must follow the server query loop, because relations index master.ServerQueries.
				// Columns come last because they index the output fields gathered above.
				BuildMasterQueryServerRelations(master, masterServerRelationJoins);
				BuildMasterQueryColumns(master, masterColumn, outputFieldsByMasterQuery, serverQueryLookupByFieldIndex);

				masterQueries.Add(master);
			}

			return masterQueries;
		}

		/// <summary>
		/// Positions in the result are the connection indices written in data source specs such as
		/// "1.T.[Orders]".
		/// </summary>
		public static string[] GetConnectionNames(string connectionParameter)
		{
			return connectionParameter.Split('|');
		}

		/// <summary>
		/// Column arguments are read through ParameterParser. Each argument text is either a
		/// calculation in parentheses, which becomes a format column, or an index into this
		/// master's output fields, which becomes a field column bound to the server query that owns
		/// that field. With no formula, every field of every server query becomes a column in
		/// server-query order.
		/// </summary>
		private void BuildMasterQueryColumns(MasterQuery masterQuery, string masterColumnsFormula,
			List<FieldOutputField> outputFields, List<ServerQuery> serverQueryLookupByFieldIndex)
		{
			if (!string.IsNullOrEmpty(masterColumnsFormula))
			{
				var rootLevel = ParameterParser.Parse(masterColumnsFormula);
				var result = rootLevel[0];
				if (result != null)
				{
					var arguments = result.Arguments;
					foreach (var argument in arguments)
					{
						var columnParam = argument.GetText(masterColumnsFormula);
						var match = ColumnParserRegex.Match(columnParam);
						Column column;

						if (match.Groups["Calculation"].Success)
						{
							// method-initiated column
							column = Column.CreateFormatColumn(match.Groups["Calculation"].Value);
						}
						else
						{
							// field-initiated column
							var fieldIndex = int.Parse(match.Groups["FieldIndex"].Value);
							// Indices follow the order of tokens in the output-field segment; an
							// index past the end throws.
							var field = outputFields[fieldIndex];
							column = Column.CreateFieldColumn(serverQueryLookupByFieldIndex[fieldIndex], field);
						}

						masterQuery.Columns.Add(column);
					}
				}
			}
			else
			{
				// take all fields in all server queries as output fields
				foreach (var column in masterQuery.ServerQueries.SelectMany(query => query.Fields.Select(field => Column.CreateFieldColumn(query, field))))
				{
					masterQuery.Columns.Add(column);
				}
			}
		}

		/// <summary>
		/// Comma-separated entries are grouped by (parent, child) server query pair.
		/// "0.2=1.0,0.3=1.1" makes one relation from 0 to 1, with key fields 2 and 3 on the parent
		/// side and 0 and 1 on the child side. The join mode comes from the first entry for a pair.
		/// An entry that does not match leaves empty groups, and int.Parse throws.
		/// </summary>
		private void BuildMasterQueryServerRelations(MasterQuery master, string serverRelationPart)
		{
			Dictionary<Tuple<int, int>, ServerQueryRelation> relationLookup = new Dictionary<Tuple<int, int>, ServerQueryRelation>();

			// Despite its name, this list is indexed by server query position.
			var serverQueryLookupByFieldIndex = master.ServerQueries;

			if (!string.IsNullOrEmpty(serverRelationPart))
			{
				var relations = serverRelationPart.Split(',');
				foreach (var rawRelation in relations)
				{
					var match = ServerRelationRegex.Match(rawRelation);
					var parentServerIndex = int.Parse(match.Groups["ParentServerIndex"].Value);
					var childServerIndex = int.Parse(match.Groups["ChildServerIndex"].Value);
					var parentFieldIndex = int.Parse(match.Groups["ParentFieldIndex"].Value);
					var childFieldIndex = int.Parse(match.Groups["ChildFieldIndex"].Value);
					var joinMode = DsJoinCodeLookup[match.Groups["Join"].Value];
					var key = Tuple.Create(parentServerIndex, childServerIndex);
					ServerQueryRelation relation;
					if (!relationLookup.TryGetValue(key, out relation))
					{
						relation = new ServerQueryRelation()
						{
							PrimaryServerQueryIndex = parentServerIndex,
							SecondaryServerQueryIndex = childServerIndex,
							JoinMode = joinMode
						};
						relationLookup.Add(key, relation);

						master.ServerQueryRelations.Add(relation);
					}

					// Field indices pick from the Fields list of the indexed server query.
					var primaryKey = serverQueryLookupByFieldIndex[parentServerIndex].Fields[parentFieldIndex];
					var secondaryKey = serverQueryLookupByFieldIndex[childServerIndex].Fields[childFieldIndex];

					relation.PrimaryKeyRelation.Add(primaryKey);
					relation.ForeignKeyRelation.Add(secondaryKey);
				}
			}
		}

		/// <summary>
		/// Runs in three passes over one table segment: data sources, then output fields, then
		/// filters. dsLookup and serverByDsLookup grow together, so index n in both means the n-th
		/// data source written in the segment, caches included; output field and filter prefixes
		/// use the same numbering. Only data sources that do not join a parent open a new server
		/// query in the returned list.
		/// </summary>
		public List<ServerQuery> BuildServerQueries(
			string tablePart, string dsRelation, string[] connectionParts,
			string outputFieldPart, string filterPart, List<string> criteria,
			out List<ServerQuery> serverQueryLookupByFieldIndex, out List<FieldOutputField> queryOutputFields)
		{
			var dsRelationLookup = BuildDataSourceRelations(dsRelation);

			var list = new List<ServerQuery>();
			serverQueryLookupByFieldIndex = new List<ServerQuery>();
			queryOutputFields = new List<FieldOutputField>();

			var dsLookup = new List<DataSource>();
			var serverByDsLookup = new List<ServerQuery>();

			foreach (var parseResult in ParseDataSource(tablePart))
			{
				var dsType = parseResult.Type;
				var dsName = parseResult.Name;
				var connectionIndex = parseResult.ConnectionIndex;

				ServerQuery parentServerQuery;
				DataSource dataSource;
				if (dsType == DataSourceType.Cache)
				{
					parentServerQuery = new ServerQuery()
					{
						DataConnection = new DataConnection()
						{
							Name = connectionParts[connectionIndex]
						}
					};
					list.Add(parentServerQuery);
					dataSource = DataSource.Create(dsType, dsName);
					dataSource.RefersTo = parseResult.RefersTo;
				}
				else
				{
					// Relation definitions are keyed by child index, and that index counts every
					// data source parsed so far.
					var dsIndex = dsLookup.Count;
					if (dsRelationLookup.ContainsKey(dsIndex))
					{
						// if this data source definition contains relation split definition
						// then join it to the other parts in a datasource
						var relationDefinition = dsRelationLookup[dsIndex];
						// Only earlier data sources are in dsLookup, so a parent index must be
						// smaller than the child's or the indexer throws.
						var parent = dsLookup[relationDefinition.ParentDsIndex];
						var parentFieldName = relationDefinition.ParentFieldName;
						var join = relationDefinition.Join;
						var fetch = relationDefinition.Fetch;

						// Relation joins need only the parent field, while field joins also carry
						// the child's field name.
						if (relationDefinition.IsRelation)
						{
							dataSource = DataSource.CreateByRelationJoin(
								dsType, dsName, parentFieldName, parent);
						}
						else
						{
							var childFieldName = relationDefinition.ChildFieldName;
							dataSource = DataSource.CreateByFieldJoin(
								dsType, dsName, parentFieldName, parent, childFieldName);
						}
						dataSource.JoinMode = join;
						dataSource.FetchMode = fetch;

						// A joined data source runs inside its parent's server query, so its own
						// connection index is ignored and no extra server query is added.
						parentServerQuery = serverByDsLookup[relationDefinition.ParentDsIndex];

						parent.ChildDataSources.Add(dataSource.Key, dataSource);
					}
					else
					{
						dataSource = DataSource.Create(dsType, dsName);
						parentServerQuery = new ServerQuery()
						{
							DataConnection = new DataConnection()
							{
								Name = connectionParts[connectionIndex]
							}
						};
						list.Add(parentServerQuery);
					}
				}
				parentServerQuery.AddDataSource(dataSource);
				serverByDsLookup.Add(parentServerQuery);

				dsLookup.Add(dataSource);
			}

			if (!string.IsNullOrEmpty(outputFieldPart))
			{
				// Tokens are split on commas, so an aggregation wrapper cannot hold a comma. A
				// token the method-call pattern rejects is used whole as the field text, with no
				// aggregation or sort.
				var outputFieldTokens = outputFieldPart.Split(',');
				foreach (var outputFieldToken in outputFieldTokens)
				{
					var methodCallMatch = FieldMethodCallRegex.Match(outputFieldToken);
					string rawOutputToken;
					Aggregation aggregation;
					SortOrder sortOrder;
					if (methodCallMatch.Success)
					{
						var aggGroup = methodCallMatch.Groups["Agg"];
						var sortGroup = methodCallMatch.Groups["Sort"];
						rawOutputToken = methodCallMatch.Groups["Field"].Value;
						aggregation = aggGroup.Success ? AggregationLookup[aggGroup.Value] : Aggregation.None;
						sortOrder = sortGroup.Success ? SortLookup[sortGroup.Value] : SortOrder.None;
					}
					else
					{
						rawOutputToken = outputFieldToken;
						aggregation = Aggregation.None;
						sortOrder = SortOrder.None;
					}
					var match = FieldRegex.Match(rawOutputToken);
					var dataSourceIndexGroup = match.Groups["DsIndex"];
					var fieldNameGroup = match.Groups["FieldName"];
					// Without an index prefix, the field belongs to data source 0.
					var dataSourceIndex = dataSourceIndexGroup.Success ? int.Parse(dataSourceIndexGroup.Value) : 0;
					var dataSource = dsLookup[dataSourceIndex];
					var serverQuery = serverByDsLookup[dataSourceIndex];
					// For a joined source this is the parent's connection, since the source shares
					// the parent's server query.
					var connectionName = serverQuery.DataConnection.Name;
					var fieldName = fieldNameGroup.Value;
					var fieldType = GetFieldType(connectionName, dataSource, fieldName);
					var outputField = FieldOutputField.Create(null, fieldName, fieldName, dataSource, fieldType);
					outputField.Aggregation = aggregation;
					outputField.SortOrder = sortOrder;
					// The same output field is appended to both out lists at the same position,
					// keeping them parallel.
					dataSource.OutputFields.Add(outputField.Key, outputField);

					queryOutputFields.Add(outputField);
					serverQueryLookupByFieldIndex.Add(serverQuery);
				}
			}

			if (!string.IsNullOrEmpty(filterPart))
			{
				var filters = filterPart.Split(',');
				// Within a segment, filters and criteria pair up strictly by position, so their
				// counts must be equal.
				if (filters.Length != criteria.Count)
					throw new Exception("Number of criteria does not match the filter fields");

				var filterCriteria = filters.Zip(criteria, (filter, criterion) => new { filter, criterion });
				foreach (var fc in filterCriteria)
				{
					var match = FieldRegex.Match(fc.filter);
					var criterion = fc.criterion;

					var dataSourceIndexGroup = match.Groups["DsIndex"];
					var fieldNameGroup = match.Groups["FieldName"];
					var dataSourceIndex = dataSourceIndexGroup.Success ? int.Parse(dataSourceIndexGroup.Value) : 0;
					var dataSource = dsLookup[dataSourceIndex];
					var fieldName = fieldNameGroup.Value;
					var isPassThroughFilter = false;
					// A "#p#" prefix marks a pass-through filter and is removed, so "1.#p#Region"
					// gives data source 1 and field "Region".
					if (fieldName.StartsWith("#p#"))
					{
						isPassThroughFilter = true;
						fieldName = fieldName.Substring(3);
					}
					var param = new FieldString(criterion, dataSource, fieldName);
					// A criterion starting with '=' is also passed to SetRefersTo, since criteria
					// skipped the eval step earlier.
					if (criterion.StartsWith("="))
						param.SetRefersTo(criterion);

					param.IsPassThroughFilter = isPassThroughFilter;

					dataSource.RangeFields.Add(param.Key, param);
				}
			}

			return list;
		}

		/// <summary>
		/// Keyed by child data source index, so each data source can have at most one parent; a
		/// second definition for the same child makes Dictionary.Add throw.
		/// </summary>
		private Dictionary<int, RelationDefinition> BuildDataSourceRelations(string relationPart)
		{
			Dictionary<int, RelationDefinition> dsRelationLookup = new Dictionary<int, RelationDefinition>();

			// create relations between datasources in datasource definition
			if (!string.IsNullOrEmpty(relationPart))
			{
				var rawRelations = relationPart.Split(',');
				foreach (var rawRelation in rawRelations)
				{
					var match = TableJoinRegex.Match(rawRelation);
					if (!match.Success)
						throw new Exception(string.Format("Failed to parse relation formula: '{0}'", rawRelation));

					var parentDsIndexGroup = match.Groups["ParentDsIndex"];
					var childDsIndexGroup = match.Groups["ChildDsIndex"];
					var parentFieldNameGroup = match.Groups["ParentFieldName"];
					var childFieldNameGroup = match.Groups["ChildFieldName"];
					var joinGroup = match.Groups["Join"];
					var fetchGroup = match.Groups["Fetch"];

					var joinMode = joinGroup.Success ? DsJoinCodeLookup[joinGroup.Value] : DataSourceJoinMode.Relation;
					// Without an explicit fetch code the join's default applies: "0.Id=1" fetches
					// a single row, and "Id~2.CustId" fetches all rows.
					var fetchMode = fetchGroup.Success
						? DsFetchCodeLookup[fetchGroup.Value]
						: DefaultJoinFetchMode[joinMode];

					var definition = new RelationDefinition()
					{
						ParentDsIndex = parentDsIndexGroup.Success ? int.Parse(parentDsIndexGroup.Value) : 0,
						DsIndex = int.Parse(childDsIndexGroup.Value),
						ParentFieldName = parentFieldNameGroup.Value,
						ChildFieldName = childFieldNameGroup.Value,
						Join = joinMode,
						Fetch = fetchMode
					};

					dsRelationLookup.Add(definition.DsIndex, definition);
				}
			}

			return dsRelationLookup;
		}

		/// <summary>
		/// A missing entity throws. For a known entity the type falls back to "String" when the
		/// field or its Type attribute is absent or empty.
		/// </summary>
		private string GetFieldType(string connectionName, DataSource dataSource, string fieldName)
		{
			// get field types
			var entity = GetEntity(connectionName, dataSource.Name);
			if (entity != null)
			{
				// since output type doesn't actually matter for query generation
				// we just use the simplest implementation
				string outputType = "String";

				// use metadata of data source to guess the data type
				EntityField entityField;
				entity.Fields.TryGetValue(fieldName, out entityField);
				if (entityField != null)
				{
					// TryGetValue assigns its out parameter even on a miss, so outputType can
					// become null here; the check below turns that back into "String".
					entityField.Attributes.TryGetValue("Type", out outputType);
					if (string.IsNullOrEmpty(outputType))
					{
						outputType = "String";
					}
				}

				return outputType;
			}

			throw new Exception(string.Format("Invalid table {0}", dataSource.Name));
		}

		/// <summary>
		/// Static and lazy: each comma item yields one result as the caller enumerates, and a
		/// malformed item throws only when it is reached. Data source names therefore cannot
		/// contain commas.
		/// </summary>
		public static IEnumerable<DataSourceParseResult> ParseDataSource(string tablePart)
		{
			var cacheNameMatch = CacheNameRegex.Match(tablePart);
			if (cacheNameMatch.Success)
			{
				tablePart = cacheNameMatch.Groups[1].Value;
			}

			foreach (var rawDs in tablePart.Split(','))
			{
				var dsMatch = DsRegex.Match(rawDs);
				if (!dsMatch.Success)
					throw new Exception(string.Format("Failed to parse table formula: '{0}'", rawDs));

				var cacheGroup = dsMatch.Groups["Cache"];
				if (cacheGroup.Success)
				{
					var cacheName = cacheGroup.Value;
					// A bare name becomes a cache on connection 0 whose RefersTo is its own name.
					var result = new DataSourceParseResult(DataSourceType.Cache, cacheName, 0);
					result.RefersTo = cacheName;
					yield return result;
				}
				else
				{
					var connectionIndex = dsMatch.Groups["ConnectionIndex"].Success
						? int.Parse(dsMatch.Groups["ConnectionIndex"].Value)
						: 0;
					// A bracketed name without a T, V or C code is also treated as a cache, but on
					// the parsed connection index, and RefersTo is not assigned here.
					var dsType = dsMatch.Groups["DsType"].Success
						? DsCodeToDsTypeLookup[dsMatch.Groups["DsType"].Value]
						: DataSourceType.Cache;
					var dsName = dsMatch.Groups["DsName"].Value;

					yield return new DataSourceParseResult(dsType, dsName, connectionIndex);
				}
			}
		}
	}
}
