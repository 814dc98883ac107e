/*
 * Runtime model for a journal upload form. QueryUpdated turns a query into the editable column
 * list: a company entry comes first when the header table has a DataAreaId field, followed by the
 * header columns and then the line columns. UpdateQuery writes the edited values back into a
 * query. It routes the company value to one of two attributes and splits the other entries into
 * header and line column lists. The two methods share _query, _companyEntry and
 * UploadColumnsCollection, so QueryUpdated has to run before UpdateQuery has anything to write.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using Type = CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
	public class JournalUploadRuntimeModel : UploadRuntimeModelBase
	{
		public JournalUploadRuntimeModel(AtlasUserControlBase host) : base(host)
		{
		}

		/// <summary>
		/// Does nothing unless IsQueryLoaded is true.
		/// </summary>
		public override void UpdateQuery(Query query)
		{
			if (IsQueryLoaded())
			{
				if (_companyEntry != null)
				{
					string company = _companyEntry.Value;
					// Both company attributes are removed first, so at most one is set afterwards.
					// For example, a value "=X" goes to CompanyRange, "X" goes to DataAreaId, and
					// an empty value leaves neither.
					query.Attributes.Remove(AtlasQueryAttributeName.CompanyRange);
					query.Attributes.Remove(AtlasQueryAttributeName.DataAreaId);
					if (!string.IsNullOrEmpty(company))
					{
						if (company.StartsWith("="))
						{
							query.Attributes[AtlasQueryAttributeName.CompanyRange] = company;
						}
						else
						{
							query.Attributes.Remove(AtlasQueryAttributeName.CompanyRange);
							query.Attributes[AtlasQueryAttributeName.DataAreaId] = company;
						}
					}
				}

				List<Column> headerColumns = new List<Column>();
				List<Column> columns = new List<Column>();
				foreach (JournalUploadRuntimeColumnData columnData in UploadColumnsCollection)
				{
					// The company entry is skipped here, because its value was written to the
					// attributes above.
					if (columnData != _companyEntry)
					{
						 //Only cache field columns
						Column column = columnData.Column;
	
						// The user's value becomes the column's default, and UpdateColumn then
						// copies the properties onto the Column.
						columnData.ColumnProperties.DefaultValue = columnData.Value;
						columnData.ColumnProperties.UpdateColumn(column);
						if (columnData.IsJournalHeader)
						{
							headerColumns.Add(column);
						}
						else
						{
							columns.Add(column);
						}
					}
				}
				AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(_query, query);

				// Both column lists are replaced outright, in the order of
				// UploadColumnsCollection.
				query.Columns = columns;
				query.JournalHeaderColumns = headerColumns;
				query.Attributes[AtlasQueryAttributeName.JournalUploadOption] = bool.TrueString;
				UploadQueryHelper.ValidateInventDim(query);
			}
		}

		public override void QueryUpdated(Query query)
		{
			// Resets all state from any earlier query before rebuilding.
			_query = query;
			UploadColumnsCollection.Clear();
			UploadColumnsCollectionView.Refresh();
			_companyEntry = null;

			string paramCompany;
			// CompanyRange is preferred; DataAreaId is used when it is missing or empty, and
			// paramCompany can still end up null.
			if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.CompanyRange, out paramCompany) || string.IsNullOrEmpty(paramCompany))
			{
				query.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out paramCompany);
			}

			Type.DataSource headerDs = query.JournalHeaderDataSource;
			var aot = _host.Client.AotByName(query.DataConnection.Name, headerDs.Name);
			AxField dataAreaIdField;
			// The company entry exists only when the header table has a DataAreaId field;
			// otherwise _companyEntry stays null, and UpdateQuery leaves the company attributes as
			// they are.
			if (aot.Fields.TryGetValue("DataAreaId", out dataAreaIdField))
			{
				string helpText = dataAreaIdField.Attributes["Label"];
				
				//Create column entry for integration company field
				Column columnEntry = new Column(new FieldOutputField(paramCompany, "DataAreaId", helpText, headerDs, "String"), 0);
				string connectionName = query.DataConnection.Name;
				_companyEntry = new JournalUploadRuntimeColumnData(columnEntry, dataAreaIdField.Attributes["HelpText"], headerDs, true, connectionName)
				{
					Value = paramCompany
				};
				UploadColumnsCollection.Add(_companyEntry);
			}

			// Called after the company entry is added, so the list order is company, then header
			// columns, then line columns.
			AddColumnsFromQuery(query, aot);
		}

		protected override void AddColumnsFromQuery(Query query, Aot aot)
		{
			// Every header entry gets the journal header data source, while each line entry uses
			// the data source found by its field's DataSourceKey.
			Type.DataSource headerDs = query.JournalHeaderDataSource;

			foreach (Column column in query.JournalHeaderColumns)
			{
				var ds = UploadDesignerUtility.GetFieldFromColumn(column);
				var dsAotName = ds.DsName;
				var dsAot = _host.Client.AotByName(query.DataConnection.Name, dsAotName);
				var aotName = ds.Name;
				// A header field that is missing from its table leaves axField null, and the help
				// text then comes only from the instructions.
				var axField = dsAot.Fields.ContainsKey(aotName) ? dsAot.Fields[aotName] : null;
				string instructions = UploadDesignerUtility.GetInstructions(column);
				string helpText = instructions;
				if (string.IsNullOrEmpty(helpText) && axField != null)
				{
					helpText = axField.Attributes["HelpText"];
				}
				UploadColumnsCollection.Add(new JournalUploadRuntimeColumnData(column, helpText, headerDs, true, query.DataConnection.Name));
			}
			{
				// Counts repeated multi-column names. For example, three multi-columns named Qty
				// get ColumnIndex 1, 2 and 3, and show as Label[1], Label[2] and Label[3]; single
				// columns leave the map alone.
				Dictionary<string, int> idMap = new Dictionary<string, int>();
				foreach (Column column in query.Columns)
				{
					var ds = UploadDesignerUtility.GetFieldFromColumn(column);
					var fieldDs = query.GetDataSource(ds.DataSourceKey);
					var fieldAot = _host.Client.AotByName(query.DataConnection.Name, fieldDs.Name);
					var axField = fieldAot.Fields[ds.Name];
					string instructions = UploadDesignerUtility.GetInstructions(column);
					string helpText = string.IsNullOrEmpty(instructions) ? axField.Attributes["HelpText"] : instructions;
					
					if(UploadDesignerUtility.GetIsMultiColumn(column))
					{
						int index;
						if(!idMap.TryGetValue(column.Name, out index))
						{
							index = 0;
						}
						
						index++;
						idMap[column.Name] = index;

						var multi = new JournalUploadRuntimeColumnData(column, helpText, fieldDs, false, query.DataConnection.Name);
						multi.IsMultiColumn = true;
						multi.ColumnIndex = index;
						UploadColumnsCollection.Add(multi);
					}
					else
					{
						UploadColumnsCollection.Add(new JournalUploadRuntimeColumnData(column, helpText, fieldDs, false, query.DataConnection.Name));
					}
				}
			}
		}

	}
}
