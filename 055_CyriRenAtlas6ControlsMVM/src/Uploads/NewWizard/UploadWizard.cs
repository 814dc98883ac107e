/*
 * Runs the new-upload flow on the host's navigation stack. ShowNew first tries to seed a draft
 * from the report query at the active selection, then shows the options and snippets page.
 * OnSelectNew sizes and pushes a step wizard, and each step's callback pushes the next:
 * connection, header table, header fields, then filters for FindReplace, or a lines table and
 * lines fields for Journal. The shared Query draft collects every choice, and the last step hands
 * the built query to the callback. Batch uploads go straight to the callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.FilterSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector;
using CyriRen.Atlas6.Controls.MVM.Uploads.UploadFieldSelector;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
	public class UploadWizard : ISnippetsLibraryManagerCallback, INewUploadOptionsCallback, ITableSelectorCallback, IUploadFieldSelectorCallback, IFilterSelectorCallback
	{
		/// <summary>
		/// The field-selector models from the latest header and lines field steps are kept so they
		/// can be cleaned up before a replacement step is built.
		/// </summary>
		private UploadFieldSelectorViewModel LastTemplate1FieldsStep;
		private UploadFieldSelectorViewModel LastTemplate2FieldsStep;
		private FilterSelectorViewModel LastFilterStep { get; set; }
		/// <summary>
		/// This is the draft that every step reads and updates. It is null until ShowNew seeds it
		/// or OnSelectNew creates it.
		/// </summary>
		private NewUploadQuery Query { get; set; }

		public IAtlasController Atlas { get; set; }
		private IUploadWizardCallback Callback { get; set; }
		private QueryPaneWizard Wizard { get; set; }
		/// <summary>
		/// The navigation is read from the callback on every access, so it follows whatever
		/// navigation the callback exposes at that moment.
		/// </summary>
		private Navigation Navigation { get { return Callback.Navigation; } }

		public UploadWizard(IAtlasController atlas, IUploadWizardCallback callback)
		{
			Atlas = atlas;
			Callback = callback;
			Wizard = new QueryPaneWizard();
		}

		/// <summary>
		/// Any steps ahead of the current one are dropped before the new page is added and
		/// activated, so going back and picking again replaces the later steps instead of stacking
		/// more.
		/// </summary>
		private void PushWizardStep(QueryWizardItem page)
		{
			Wizard.ClearForwardHistory();
			Wizard.Items.Add(page);
			Wizard.SetActive(page, true);
		}

		/// <summary>
		/// The draft is reset first so that nothing left from an earlier run is reused when seeding
		/// finds no suitable query.
		/// </summary>
		public void ShowNew()
		{
			Query = null;
			Navigation.ClearForwardHistory();

			Query = CreateFromSelectedQuery();

			ShowNewOptions();
		}

		/// <summary>
		/// The method builds an Append draft that mirrors the report query at the active selection.
		/// It returns null when no such query exists or when building throws; any exception is
		/// logged and not rethrown.
		/// </summary>
		private NewUploadQuery CreateFromSelectedQuery()
		{
			try
			{
				// Only the first query at the selection whose presentation is a report is used.
				// Any other queries there are ignored.
				ClientQuery clientQuery = (from query in Atlas.AtlasAddIn.GetQueriesAtSelection(Atlas.Core.GetActiveSelection())
				                           where query.Presentation is ReportPresentation
				                           select query).FirstOrDefault();
				if (clientQuery != null &&
					clientQuery.UnionQuery != null &&
				    clientQuery.UnionQuery.PrimaryMasterQuery != null &&
				    clientQuery.UnionQuery.PrimaryMasterQuery.ServerQueries.Any())
				{
					NewUploadQuery newQuery = new NewUploadQuery();

					// Only the first server query of the primary master query is used.
					IServerQuery serverQuery = clientQuery.UnionQuery.PrimaryMasterQuery.ServerQueries[0];

					newQuery.UploadType = UploadQueryType.Append;

					// If no service matches the connection name, the draft is still returned, but
					// it has no connection and no templates.
					var service = Atlas.Services.FirstOrDefault(serviceItem => serviceItem.EqualsConnection(serverQuery.DataConnection.Name));
					if (service != null)
					{
						var connection = NewDataConnection.Create(service);
						newQuery.Connection = connection;

						NewQuery template1Query = new NewQuery()
							                          {
								                          Connection = connection,
							                          };
						var dataSource = serverQuery.PrimaryDataSource;

						var newDataSource = new NewDataSource()
						{
							Name = dataSource.Name,
							Label = dataSource.Label,
							DsType = dataSource.DataSourceType
						};

						var entity = Atlas.EntityByName(connection.Name, dataSource.Name);
						newDataSource.LoadDefaultFromEntity(entity);
						template1Query.SetDataSource(newDataSource);

						var template = new UploadQueryTemplate(template1Query)
							               {
								               UploadType = newQuery.UploadType
							               };
						newQuery.UploadTemplates.Add(template);

						// Each output column of the report becomes an upload field on the header
						// template.
						foreach (FieldOutputField outputField in dataSource.OutputFields.Values)
						{
							EntityField entityField;
							entity.Fields.TryGetValue(outputField.Name, out entityField);

							NewField field = new NewField(newDataSource, entityField)
												 {
													 Name = outputField.Name
												 };
							newQuery.AddField(Atlas, template, field);

							// The field's upload value refers back to the report column. For
							// example, a control titled Sales and a field Amount give
							// "=Sales.Amount".
							string value = string.Format("={0}.{1}", clientQuery.ContentControlTitle, outputField.Name);
							field.UploadProperties.Value.Value = value;
						}
					}


					return newQuery;
				}
			}
			catch (Exception e)
			{
				AtlasEventLog.Write("Unexpected error when generating upload query from selection", e,
									EventLogEntryType.Error);
			}

			return null;
		}

		/// <summary>
		/// The options page is preset from the seeded draft when one exists. Otherwise it defaults
		/// to Append with a title pattern of "New {0}".
		/// </summary>
		private void ShowNewOptions()
		{
			NewUploadType defaultUploadType = NewUploadType.Append;

			string defaultTitle = "New {0}";

			if (Query != null)
			{
				var defaultTable = Query.Template1?.Query?.PrimaryDataSource?.Name;
				if (!string.IsNullOrEmpty(defaultTable))
				{
					// The doubled braces keep a literal placeholder in the pattern. For example, a
					// table named Orders gives "Orders {0}".
					defaultTitle = string.Format("{0} {{0}}", defaultTable);
				}

				// Any upload type not listed here keeps the Append default.
				switch (Query.UploadType)
				{
					case UploadQueryType.Append:
						defaultUploadType = NewUploadType.Append;
						break;
					case UploadQueryType.Update:
						defaultUploadType = NewUploadType.Update;
						break;
					case UploadQueryType.FindReplace:
						defaultUploadType = NewUploadType.FindReplace;
						break;
					case UploadQueryType.Journal:
						defaultUploadType = NewUploadType.Journal;
						break;
				}
			}

			var optionsViewModel = new NewUploadOptionsViewModel(Atlas, this, defaultUploadType, defaultTitle);

			// This filter accepts every snippet, and the supported types limit the list to upload
			// snippets.
			var snippetsLibraryViewModel = new SnippetsLibrarySelectorViewModel(Atlas, _ => true, Callback, LoadSnippet)
											   {
												   Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.Snippets),
												   SupportedSnippetTypes = SnippetsLibrarySelectorViewModel.UploadTypes
											   };
			snippetsLibraryViewModel.CanBrowseAndLoadSnippet = true;
			snippetsLibraryViewModel.LoadSnippets();

			var viewModel = new NewUploadContainerViewModel(Atlas, optionsViewModel, snippetsLibraryViewModel);
			// The options page goes onto the host navigation, not the step wizard. Back therefore
			// leaves the flow, and pages ahead of it are dropped first.
			viewModel.BackCommand = Navigation.PreviousCommand;

			Navigation.ClearForwardHistory();
			Navigation.Push(viewModel);
			Navigation.SetActive(viewModel, true);
		}

		/// <summary>
		/// The selector preselects the draft's current connection, or nothing when there is none
		/// yet. Cache sources are switched off for uploads.
		/// </summary>
		private void ShowConnectionSelector()
		{
			var currentDataConnection = string.Empty;
			if (Query != null &&
				Query.Connection != null)
			{
				currentDataConnection = Query.Connection.Name;
			}

			var viewModel = new ConnectionSelectorViewModel(Atlas, OnSelectConnection, OnSelectCache, GetServices, isCacheSupported: false, connectionName: currentDataConnection);

			var wizardItem = new QueryWizardItem(Wizard)
							{ 
								Title = "Data sources", 
								Content = viewModel,
								BackCommand = Navigation.PreviousCommand,
								NextCommand = viewModel.NextCommand
							};
			PushWizardStep(wizardItem);
		}

		/// <summary>
		/// This step needs Query.Connection, which OnSelectConnection sets before it calls here.
		/// The draft's current header table is preselected when one exists.
		/// </summary>
		private void ShowTemplate1Tables()
		{
			var currentDataSource = string.Empty;
			if (Query.Template1 != null &&
				Query.Template1.Query != null &&
				Query.Template1.Query.PrimaryDataSource != null)
			{
				currentDataSource = Query.Template1.Query.PrimaryDataSource.Name;
			}

			var viewModel = new DataSourceBuilderViewModel(this, OnSetTemplate1DataSource, Query.Connection, currentDataSource);

			var wizardItem = new QueryWizardItem(Wizard)
			{
				Title = Query.Connection.Name,
				Content = viewModel,
				NextCommand = viewModel.NextCommand,
				BackCommand = Wizard.PreviousItemCommand
			};
			PushWizardStep(wizardItem);
		}

		/// <summary>
		/// This step picks the lines table for Journal uploads. It preselects the second template's
		/// table when one exists.
		/// </summary>
		private void ShowLinesTable()
		{
			var currentDataSource = string.Empty;
			if (Query.Template2 != null &&
				Query.Template2.Query != null &&
				Query.Template2.Query.PrimaryDataSource != null)
			{
				currentDataSource = Query.Template2.Query.PrimaryDataSource.Name;
			}

			var viewModel = new DataSourceBuilderViewModel(this, OnSetLineTemplateDataSource, Query.Connection, currentDataSource);

			var wizardItem = new QueryWizardItem(Wizard)
			{
				Title = Query.Connection.Name,
				Content = viewModel,
				NextCommand = viewModel.NextCommand,
				BackCommand = Wizard.PreviousItemCommand
			};
			PushWizardStep(wizardItem);
		}

		/// <summary>
		/// This step needs Template1, which OnSetTemplate1DataSource ensures before it calls here.
		/// The previous selector model is cleaned up before a new one replaces it.
		/// </summary>
		private QueryWizardItem ShowTemplate1Fields()
		{
			UploadQueryTemplate template = Query.Template1;
			NewQuery templateQuery = template.Query;


			if (LastTemplate1FieldsStep != null)
			{
				LastTemplate1FieldsStep.Cleanup();
			}

			var fieldsViewModel = LastTemplate1FieldsStep = new UploadFieldSelectorViewModel(this, Query, template, false,
			                                                                               OnTemplate1FieldsCompleted);

			// Only snippets that use this template's connection and table are offered. The lambda
			// reads the template query each time it filters.
			var snippetsLibraryViewModel = new SnippetsLibrarySelectorViewModel(Atlas, 
				snippet =>
				{
					var connectionName = templateQuery.ConnectionName;
					var dataSourceName = templateQuery.PrimaryDataSource.Name;
					return snippet.UsesDataSource(connectionName, dataSourceName);
				}, 
				this, LoadSnippet);
			snippetsLibraryViewModel.SupportedSnippetTypes = new[] { SnippetsLibrarySelectorViewModel.GetSupportedType(Query.UploadType) };
			snippetsLibraryViewModel.LoadSnippets();
			fieldsViewModel.SnippetsLibrary = snippetsLibraryViewModel;

			var wizardItem = new UploadFieldWizardItem(Wizard)
								 { 
									 Title = templateQuery.PrimaryDataSource.DisplayLabel, 
									 Content = fieldsViewModel,
									 NextCommand = fieldsViewModel.NextCommand,
									 BackCommand = Wizard.PreviousItemCommand
								 };
			PushWizardStep(wizardItem);

			return wizardItem;
		}

		/// <summary>
		/// This is the final step for FindReplace. Its Next builds and completes the query instead
		/// of moving on.
		/// </summary>
		private QueryWizardItem ShowTemplate1Filters()
		{
			NewQuery utilityQuery = Query.Template1.Query;

			if (LastFilterStep != null)
			{
				LastFilterStep.Cleanup();
			}

			var viewModel = LastFilterStep = new FilterSelectorViewModel(utilityQuery, this, isUploadQuery: true);
			var wizardItem = new QueryWizardItem(Wizard)
			{ 
				Title = utilityQuery.PrimaryDataSource.DisplayLabel, 
				Content = viewModel,
				NextCommand = WizardCompletedCommand,
				BackCommand = Wizard.PreviousItemCommand
			};

			// The step is marked as the last one before it is pushed, so it is shown with the
			// Create label.
			SetLastStep(wizardItem);
			PushWizardStep(wizardItem);

			return wizardItem;
		}

		/// <summary>
		/// A new command is created on every read. Each one runs OnWizardCompleted.
		/// </summary>
		public RelayCommand WizardCompletedCommand
		{
			get { return new RelayCommand(OnWizardCompleted); }
		}

		/// <summary>
		/// This is the final step for Journal uploads. It edits the lines template in the same way
		/// the header step edits Template1.
		/// </summary>
		private QueryWizardItem ShowLinesTemplateFields()
		{
			UploadQueryTemplate template = Query.Template2;
			NewQuery templateQuery = template.Query;

			if (LastTemplate2FieldsStep != null)
			{
				LastTemplate2FieldsStep.Cleanup();
			}

			var fieldsViewModel = LastTemplate2FieldsStep = new UploadFieldSelectorViewModel(this, Query, template, false,
			                                                                               OnLinesTemplateFieldsCompleted);

			var snippetsLibraryViewModel = new SnippetsLibrarySelectorViewModel(Atlas,
			                                    snippet =>
			                                    {
				                                    var connectionName = templateQuery.ConnectionName;
				                                    var dataSourceName = templateQuery.PrimaryDataSource.Name;
				                                    return snippet.UsesDataSource(connectionName, dataSourceName);
			                                    },
			                                    this, LoadSnippet);
			snippetsLibraryViewModel.SupportedSnippetTypes = new[] { SnippetsLibrarySelectorViewModel.GetSupportedType(Query.UploadType) };
			snippetsLibraryViewModel.LoadSnippets();
			fieldsViewModel.SnippetsLibrary = snippetsLibraryViewModel;

			var wizardItem = new UploadFieldWizardItem(Wizard)
			{ 
				Title = templateQuery.PrimaryDataSource.DisplayLabel, 
				Content = fieldsViewModel,
				NextCommand = fieldsViewModel.NextCommand,
				BackCommand = Wizard.PreviousItemCommand
			};

			SetLastStep(wizardItem);
			PushWizardStep(wizardItem);

			return wizardItem;
		}

		/// <summary>
		/// All four query-based types push the step wizard and begin at the connection step. Batch
		/// bypasses the wizard. Any other value does nothing.
		/// </summary>
		public void OnSelectNew(string title, NewUploadType newUploadType)
		{
			switch (newUploadType)
			{
				case NewUploadType.Append:
				case NewUploadType.Update:
				case NewUploadType.FindReplace:
				case NewUploadType.Journal:
					// The step count matches the path each type takes. Append and Update use 3
					// steps: connection, table and fields. FindReplace adds filters for 4. Journal
					// adds a lines table and lines fields for 5.
					int stepCount = 0;
					UploadQueryType queryType;
					switch (newUploadType)
					{
						case NewUploadType.Append:
							queryType = UploadQueryType.Append;
							stepCount = 3;
							break;
						case NewUploadType.Update:
							queryType = UploadQueryType.Update;
							stepCount = 3;
							break;
						case NewUploadType.FindReplace:
							queryType = UploadQueryType.FindReplace;
							stepCount = 4;
							break;
						case NewUploadType.Journal:
							queryType = UploadQueryType.Journal;
							stepCount = 5;
							break;
						default:
							throw new ArgumentOutOfRangeException("newUploadType", newUploadType, null);
					}

					// A draft seeded by ShowNew is kept, so its connection and templates become
					// the preselected values in later steps.
					if (Query == null)
					{
						Query = new NewUploadQuery();
					}

					Query.UploadType = queryType;
					Query.Title = title;

					// The steps from any earlier run are removed before the wizard is pushed
					// again.
					Wizard.Items.Clear();
					Wizard.NumSteps = stepCount;
					Navigation.ClearForwardHistory();
					Navigation.Push(Wizard);
					Navigation.SetActive(Wizard, true);

					ShowConnectionSelector();
					break;
				case NewUploadType.Batch:
					Callback.CreateNewBatch(title);
					break;
			}
		}

		/// <summary>
		/// The templates are cleared only when the connection changes. Picking the same connection
		/// again keeps the tables and fields already chosen.
		/// </summary>
		private void OnSelectConnection(ServiceViewModel service)
		{
			if (Query.Connection == null || 
				!service.EqualsConnection(Query.Connection.Name))
			{
				Query.Connection = NewDataConnection.Create(service);
				Query.UploadTemplates.Clear();
			}
			
			ShowTemplate1Tables();
		}

		private void OnSelectCache(ServiceViewModel service)
		{
			throw new NotImplementedException("Cache data source not supported for upload");
		}

		/// <summary>
		/// Only services that have upload enabled are offered as connections.
		/// </summary>
		private List<ServiceViewModel> GetServices()
		{
			return Atlas.Services.Where(s => s.Service.EnableUpload).ToList();
		}

		/// <summary>
		/// The header template is rebuilt only when the chosen table's name differs from the
		/// current one, or when no header table exists yet. Picking the same table keeps the
		/// earlier field choices.
		/// </summary>
		private void OnSetTemplate1DataSource(NewDataSource dataSource)
		{
			bool resetTable = true;
			if ( Query.Template1 != null &&
				 Query.Template1.Query != null &&
				 Query.Template1.Query.PrimaryDataSource != null)
			{
				resetTable = !Query.Template1.Query.PrimaryDataSource.Name.Equals(dataSource.Name);
			}

			if (resetTable)
			{
				var template1Query = new NewQuery()
											{
												Connection = Query.Connection
											};
				template1Query.SetDataSource(dataSource);

				var template1 = new UploadQueryTemplate(template1Query)
					                {
						                UploadType = Query.UploadType
					                };
				// The new template starts with the default upload fields for the chosen table.
				NewUploadQuery.AddDefaultUploadFields(Atlas, template1, dataSource);

				// Clearing the templates also removes any lines template, because a new header
				// table makes it invalid.
				Query.UploadTemplates.Clear();
				Query.UploadTemplates.Add(template1);
			}

			var fieldItem = ShowTemplate1Fields();
			// For Append and Update, the fields step ends the flow, so it becomes the Create step.
			// The other types go on to further steps.
			switch (Query.UploadType)
			{
				case UploadQueryType.Append:
				case UploadQueryType.Update:
					SetLastStep(fieldItem);
					break;
				case UploadQueryType.FindReplace:
				case UploadQueryType.Journal:
					// Will show next step
					break;
			}
		}

		/// <summary>
		/// The step's Next button is labelled Create, and its command type is set to Insert.
		/// </summary>
		private void SetLastStep(WizardItem item)
		{
			item.NextLabel = "Create";
			item.NextCommandType = WizardNextCommandType.Insert;
		}

		/// <summary>
		/// The lines template is linked to Template1 as its parent. It is rebuilt only when its
		/// table name changes or when no lines table exists yet.
		/// </summary>
		private void OnSetLineTemplateDataSource(NewDataSource dataSource)
		{
			bool resetTable = true;
			if (Query.Template2 != null &&
				Query.Template2.Query != null &&
				Query.Template2.Query.PrimaryDataSource != null)
			{
				resetTable = !Query.Template2.Query.PrimaryDataSource.Name.Equals(dataSource.Name);
			}

			if (resetTable)
			{
				var template2Query = new NewQuery()
										{
											Connection = Query.Connection
										};
				template2Query.SetDataSource(dataSource);


				var template2 = new UploadQueryTemplate(template2Query)
									{
										UploadType = Query.UploadType,
										ParentTemplate = Query.Template1
									};
				NewUploadQuery.AddDefaultUploadFields(Atlas, template2, dataSource);

				// The header template is kept and the lines template is placed after it. A draft
				// with no header template is reported as an error.
				var templates = Query.UploadTemplates.Take(1).ToList();
				if (templates.Count != 1)
				{
					throw new Exception("Header template expected but not found");
				}

				templates.Add(template2);

				Query.UploadTemplates.Clear();
				Query.UploadTemplates.AddRange(templates);
			}

			ShowLinesTemplateFields();
		}

		/// <summary>
		/// The entity's declared unique fields are returned when it has any. Otherwise the method
		/// falls back to every distinct field named in any index, looked up by name in the entity's
		/// fields.
		/// </summary>
		public static IList<EntityField> GetUniqueFields(Entity entity)
		{
			IList<EntityField> uniqueFields = entity.GetUniqueFields();

			if (!uniqueFields.Any())
			{
				uniqueFields = entity.Indexes.SelectMany(index => index.Value).Distinct().Select(name => entity.Fields[name]).ToList();
			}

			return uniqueFields;
		}

		#region Implementation of ISnippetsLibraryManagerCallback

		public void ShowPopup(ShowDialogParameter parameter)
		{
			Callback.ShowPopup(parameter);
		}

		/// <summary>
		/// Only the snippet's first query is used. An upload query completes as a query, and a
		/// batch task completes as a batch. Anything else, including an empty snippet, is ignored.
		/// </summary>
		public void LoadSnippet(CyriRen.Atlas6.Common.PCL.PresentationLayer.AtlasSnippet snippet)
		{
			IQuery query = snippet.Queries.FirstOrDefault();
			var uploadQuery = query as UploadQuery;
			if ( uploadQuery != null )
			{
				Callback.OnCompleted(uploadQuery);
				return;
			}

			var uploadTask = query as BatchTask;
			if (uploadTask != null)
			{
				Callback.OnCompletedBatch(uploadTask);
			}
		}

		public bool IsSnippetsSupported
		{
			get { return true; }
		}

		#endregion Implementation of ISnippetsLibraryManagerCallback

		#region Implementation of IFilterSelectorCallback
		/// <summary>
		/// These explicit members route the filter selector's needs to the public Atlas property
		/// and to ShowPopup.
		/// </summary>
		IAtlasController IFilterSelectorCallback.Atlas
		{
			get { return Atlas; }
		}

		void IFilterSelectorCallback.ShowPopup(ShowDialogParameter parameter)
		{
			ShowPopup(parameter);
		}
		#endregion Implementation of IFilterSelectorCallback

		/// <summary>
		/// The upload type decides the next step after the header fields. Append and Update finish
		/// here, FindReplace adds filters, and Journal adds the lines table. Any error is shown to
		/// the user and is not rethrown.
		/// </summary>
		private void OnTemplate1FieldsCompleted()
		{
			try
			{
				switch (Query.UploadType)
				{
					case UploadQueryType.Append:
					case UploadQueryType.Update:
						OnWizardCompleted();
						break;
					case UploadQueryType.FindReplace:
						ShowTemplate1Filters();
						break;
					case UploadQueryType.Journal:
						ShowLinesTable();
						break;
				}
			}
			catch (Exception e)
			{
				Atlas.ShowErrorMessage("Upload wizard error", e);
			}
		}

		private void OnLinesTemplateFieldsCompleted()
		{
			OnWizardCompleted();
		}

		/// <summary>
		/// The draft is built into a client query and handed to the callback. If the build fails,
		/// an error message is shown and the callback is not called.
		/// </summary>
		private void OnWizardCompleted()
		{
			try
			{
				var clientQuery = new NewUploadQueryBuilder(Atlas).BuildQuery(Query);
				Callback.OnCompleted(clientQuery);
			}
			catch (Exception e)
			{
				Atlas.ShowErrorMessage("Failed to build query", e);
			}
		}
	}
}
