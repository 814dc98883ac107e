// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: turns fields, relations, predicates, sort and group
// clauses into SQL for one command. Identifiers are double-quoted (SQL standard: SQLite and SQL Server
// both take them), table names are used without catalog/schema, values always become parameters.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Builds the SQL text of one command and adds its parameters.</summary>
    public class QueryBuilder
    {
        private readonly IPersistenceInfoProvider _persistenceInfoProvider;
        private readonly DbCommand _command;
        private int _parameterCount;

        public QueryBuilder(IPersistenceInfoProvider persistenceInfoProvider, DbCommand command)
        {
            if (persistenceInfoProvider == null)
            {
                throw new ArgumentNullException("persistenceInfoProvider");
            }
            _persistenceInfoProvider = persistenceInfoProvider;
            _command = command;
        }


        /// <summary>Quotes an identifier.</summary>
        public static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Adds a parameter with the value given and returns its name.</summary>
        public string AddParameter(object value)
        {
            string name = "@p" + _parameterCount.ToString(CultureInfo.InvariantCulture);
            _parameterCount++;
            DbParameter parameter = _command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = ToDbValue(value);
            _command.Parameters.Add(parameter);
            return name;
        }

        /// <summary>The persistence info of a field.</summary>
        public IFieldPersistenceInfo GetPersistenceInfo(IEntityFieldCore field)
        {
            return _persistenceInfoProvider.GetFieldPersistenceInfo(field.ContainingObjectName, field.Name);
        }

        /// <summary>The table an entity is mapped on.</summary>
        public string GetTableName(string entityName)
        {
            IFieldPersistenceInfo[] infos = _persistenceInfoProvider.GetFieldPersistenceInfos(entityName);
            if (infos.Length == 0 || infos[0] == null)
            {
                throw new InvalidOperationException(entityName + " has no mapped fields.");
            }
            return infos[0].SourceObjectName;
        }

        /// <summary>"alias"."COLUMN", or "TABLE"."COLUMN" when the field has no object alias.</summary>
        public string FieldReference(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo)
        {
            return FieldReference(field, persistenceInfo, field.ObjectAlias);
        }

        /// <summary>As FieldReference, with the table alias given.</summary>
        public string FieldReference(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo, string objectAlias)
        {
            IFieldPersistenceInfo info = persistenceInfo ?? GetPersistenceInfo(field);
            string table = string.IsNullOrEmpty(objectAlias) ? info.SourceObjectName : objectAlias;
            return Quote(table) + "." + Quote(info.SourceColumnName);
        }

        /// <summary>The field reference wrapped in its aggregate function.</summary>
        public string AggregatedFieldReference(IEntityFieldCore field)
        {
            // Only the mapped column and its aggregate are rendered: LLBLGen Pro also renders a
            // field's ExpressionToApply in place of the column, and this stub never does.
            string column = FieldReference(field, null);
            switch (field.AggregateFunctionToApply)
            {
                case AggregateFunction.None: return column;
                case AggregateFunction.Count: return "COUNT(" + column + ")";
                case AggregateFunction.CountAll: return "COUNT(*)";
                case AggregateFunction.Sum: return "SUM(" + column + ")";
                case AggregateFunction.Avg: return "AVG(" + column + ")";
                case AggregateFunction.Max: return "MAX(" + column + ")";
                case AggregateFunction.Min: return "MIN(" + column + ")";
                default: throw new ArgumentOutOfRangeException("field", "Unknown aggregate function.");
            }
        }

        /// <summary>SELECT [DISTINCT] fields FROM joins [WHERE] [GROUP BY] [ORDER BY] [LIMIT].</summary>
        public string BuildSelect(IEntityFields2 fields, IRelationPredicateBucket filterBucket, ISortExpression sortClauses,
                                  IGroupByCollection groupByClause, int maxNumberOfItemsToReturn, bool allowDuplicates)
        {
            var text = new StringBuilder("SELECT ");
            if (!allowDuplicates)
            {
                text.Append("DISTINCT ");
            }
            var usedAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < fields.Count; i++)
            {
                IEntityField2 field = fields[i];
                if (field == null)
                {
                    throw new InvalidOperationException("Field " + i + " of the select list is not defined.");
                }
                string alias = field.Alias;
                for (int n = 1; !usedAliases.Add(alias); n++)
                {
                    alias = field.Alias + "_" + n.ToString(CultureInfo.InvariantCulture);
                }
                if (i > 0)
                {
                    text.Append(", ");
                }
                text.Append(AggregatedFieldReference(field)).Append(" AS ").Append(Quote(alias));
            }
            text.Append(" FROM ").Append(BuildFrom(fields[0], filterBucket == null ? null : filterBucket.Relations));
            AppendWhere(text, filterBucket == null ? null : filterBucket.PredicateExpression);
            if (groupByClause != null && groupByClause.Count > 0)
            {
                text.Append(" GROUP BY ");
                bool first = true;
                foreach (IEntityFieldCore field in groupByClause)
                {
                    text.Append(first ? string.Empty : ", ").Append(FieldReference(field, null));
                    first = false;
                }
            }
            if (sortClauses != null && sortClauses.Count > 0)
            {
                text.Append(" ORDER BY ");
                bool first = true;
                foreach (ISortClause clause in sortClauses)
                {
                    text.Append(first ? string.Empty : ", ")
                        .Append(AggregatedFieldReference(clause.FieldToSortCore))
                        .Append(clause.SortOperatorToUse == SortOperator.Descending ? " DESC" : " ASC");
                    first = false;
                }
            }
            if (maxNumberOfItemsToReturn > 0)
            {
                text.Append(" LIMIT ").Append(maxNumberOfItemsToReturn.ToString(CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>Appends " WHERE ..." when the filter renders to anything.</summary>
        public void AppendWhere(StringBuilder text, IPredicate filter)
        {
            if (filter == null)
            {
                return;
            }
            string where = filter.ToQueryText(this);
            if (!string.IsNullOrEmpty(where))
            {
                text.Append(" WHERE ").Append(where);
            }
        }

        /// <summary>The FROM clause: the first field's table, or the join tree of the relations.</summary>
        public string BuildFrom(IEntityFieldCore firstField, IRelationCollection relations)
        {
            if (relations == null || relations.Count == 0)
            {
                return TableSpec(firstField.ContainingObjectName, firstField.ObjectAlias);
            }
            var text = new StringBuilder();
            var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < relations.Count; i++)
            {
                IRelation relation = relations[i];
                var entityRelation = relation as EntityRelation;
                if (entityRelation != null)
                {
                    AppendEntityRelation(text, present, entityRelation, relations.GetAliasStart(i), relations.GetAliasEnd(i), relations.GetHint(i));
                    continue;
                }
                var dynamicRelation = relation as IDynamicRelation;
                if (dynamicRelation != null)
                {
                    AppendDynamicRelation(text, present, dynamicRelation);
                    continue;
                }
                throw new NotSupportedException("Unsupported relation type: " + relation.GetType().Name);
            }
            return text.ToString();
        }

        private void AppendEntityRelation(StringBuilder text, HashSet<string> present, EntityRelation relation, string aliasStart, string aliasEnd, JoinHint hint)
        {
            if (relation.AmountFields == 0)
            {
                throw new InvalidOperationException("Relation " + relation.MappedFieldName + " has no field pairs.");
            }
            string startEntity = relation.StartEntityIsPkSide ? relation.PkEntityName : relation.FkEntityName;
            string endEntity = relation.StartEntityIsPkSide ? relation.FkEntityName : relation.PkEntityName;
            string pkAlias = relation.StartEntityIsPkSide ? aliasStart : aliasEnd;
            string fkAlias = relation.StartEntityIsPkSide ? aliasEnd : aliasStart;
            var on = new StringBuilder();
            for (int i = 0; i < relation.AmountFields; i++)
            {
                if (i > 0)
                {
                    on.Append(" AND ");
                }
                on.Append(FieldReference(relation.GetPKEntityFieldCore(i), null, pkAlias))
                  .Append(" = ")
                  .Append(FieldReference(relation.GetFKEntityFieldCore(i), null, fkAlias));
            }
            string startKey = TableKey(startEntity, aliasStart);
            string endKey = TableKey(endEntity, aliasEnd);
            if (text.Length == 0)
            {
                text.Append(TableSpec(startEntity, aliasStart));
                present.Add(startKey);
            }
            if (present.Contains(startKey) || !present.Contains(endKey))
            {
                if (!present.Contains(startKey))
                {
                    // neither side is in the join tree yet: the start side comes in with a plain join
                    text.Append(" CROSS JOIN ").Append(TableSpec(startEntity, aliasStart));
                    present.Add(startKey);
                }
                text.Append(JoinKeyword(hint)).Append(TableSpec(endEntity, aliasEnd)).Append(" ON ").Append(on);
                present.Add(endKey);
            }
            else
            {
                // the end side is already joined: bring the start side in, with the join direction turned round
                text.Append(JoinKeyword(Reverse(hint))).Append(TableSpec(startEntity, aliasStart)).Append(" ON ").Append(on);
                present.Add(startKey);
            }
        }

        private void AppendDynamicRelation(StringBuilder text, HashSet<string> present, IDynamicRelation relation)
        {
            string leftKey = OperandKey(relation.LeftOperand, relation.AliasLeftOperand);
            if (text.Length == 0)
            {
                text.Append(OperandSpec(relation.LeftOperand, relation.AliasLeftOperand));
                present.Add(leftKey);
            }
            if (relation.RightOperand == null)
            {
                return;
            }
            if (relation.OnClause == null)
            {
                throw new InvalidOperationException("A dynamic relation needs an ON clause.");
            }
            string rightKey = OperandKey(relation.RightOperand, relation.AliasRightOperand);
            string on = relation.OnClause.ToQueryText(this);
            if (present.Contains(leftKey) || !present.Contains(rightKey))
            {
                if (!present.Contains(leftKey))
                {
                    text.Append(" CROSS JOIN ").Append(OperandSpec(relation.LeftOperand, relation.AliasLeftOperand));
                    present.Add(leftKey);
                }
                text.Append(JoinKeyword(relation.HintForJoins)).Append(OperandSpec(relation.RightOperand, relation.AliasRightOperand)).Append(" ON ").Append(on);
                present.Add(rightKey);
            }
            else
            {
                text.Append(JoinKeyword(Reverse(relation.HintForJoins))).Append(OperandSpec(relation.LeftOperand, relation.AliasLeftOperand)).Append(" ON ").Append(on);
                present.Add(leftKey);
            }
        }

        private string OperandSpec(object operand, string alias)
        {
            var entity = operand as IEntity2;
            if (entity != null)
            {
                return TableSpec(entity.LLBLGenProEntityName, alias);
            }
            // A DerivedTableDefinition operand throws here, whereas LLBLGen Pro accepts derived
            // tables as dynamic relation operands and renders them as sub queries in the FROM
            // clause.
            throw new NotSupportedException("Derived tables are not supported by this runtime.");
        }

        private static string OperandKey(object operand, string alias)
        {
            var entity = operand as IEntity2;
            if (entity != null)
            {
                return string.IsNullOrEmpty(alias) ? entity.LLBLGenProEntityName : alias;
            }
            var derivedTable = operand as DerivedTableDefinition;
            return derivedTable != null ? derivedTable.Alias : alias;
        }

        private static string TableKey(string entityName, string alias)
        {
            return string.IsNullOrEmpty(alias) ? entityName : alias;
        }

        private string TableSpec(string entityName, string alias)
        {
            string table = Quote(GetTableName(entityName));
            return string.IsNullOrEmpty(alias) ? table : table + " " + Quote(alias);
        }

        private static JoinHint Reverse(JoinHint hint)
        {
            switch (hint)
            {
                case JoinHint.Left: return JoinHint.Right;
                case JoinHint.Right: return JoinHint.Left;
                default: return hint;
            }
        }

        private static string JoinKeyword(JoinHint hint)
        {
            switch (hint)
            {
                case JoinHint.Left: return " LEFT JOIN ";
                case JoinHint.Right: return " RIGHT JOIN ";
                default: return " INNER JOIN ";
            }
        }

        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
