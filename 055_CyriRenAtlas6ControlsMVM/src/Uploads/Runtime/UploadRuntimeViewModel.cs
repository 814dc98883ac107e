/*
 * Backs the runtime screen for an upload query. Load takes a query and, for each template, builds
 * one field node per visible upload field. For Update and FindReplace uploads it also builds one
 * filter node per query filter. The controller is reached only through Callback.Atlas, so with a
 * null callback, as in the samples, Atlas is null. RunCommand builds the final upload query with
 * NewUploadQueryBuilder and passes it to Callback.RunUpload; it is enabled only while the builder
 * reports that the query can be built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Runtime
{
    public class UploadRuntimeViewModel : ViewModelBase, IHelpSource
    {
        private NewUploadQuery _uploadQuery;
        private bool _IsShowFilters = false;
        readonly ObservableCollection<UploadRuntimeFilterNode> _filters = new ObservableCollection<UploadRuntimeFilterNode>();
        readonly ObservableCollection<UploadRuntimeFieldNode> _fields = new ObservableCollection<UploadRuntimeFieldNode>();

        public UploadRuntimeViewModel(IUploadRuntimeCallback callback)
        {
            Callback = callback;
            // Atlas is derived from Callback, so Callback must be assigned first; with a null
            // callback, Help stays null.
            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.Runtime);
        }

        public IUploadRuntimeCallback Callback { get; set; }

        #region Sample data

        public static UploadRuntimeViewModel SampleFieldsFilters
        {
            get
            {
                try
                {
                    UploadRuntimeViewModel colorizer = CreateSample();
                    colorizer.IsShowFilters = true;
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }

            }
        }
        public static UploadRuntimeViewModel SampleFields
        {
            get
            {
                try
                {
                    UploadRuntimeViewModel colorizer = CreateSample();
                    colorizer.IsShowFilters = false;
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }

            }
        }
        public static UploadRuntimeViewModel SampleNoFields
        {
            get
            {
                try
                {
                    UploadRuntimeViewModel colorizer = CreateSample();
                    // Clears the nodes after Load, leaving HasFields false for the empty-state
                    // design view.
                    colorizer.Fields.Clear();
                    colorizer.Filters.Clear();
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }

            }
        }

        /// <summary>
        /// Design-time instance with a null callback, so Atlas and Help are null and the lookups
        /// cannot reach a controller.
        /// </summary>
        private static UploadRuntimeViewModel CreateSample()
        {
            UploadRuntimeViewModel vm = new UploadRuntimeViewModel(null)
            {
                BackCommand = new RelayCommand(() =>
                {
                }),
            };

            NewField.CreateSampleCustTable(out var dataSource, out var fields, out var filters);

            var query = new NewQuery();
            foreach (var nf in fields)
            {
                // Each sample field gets fresh upload properties so the metadata below has
                // somewhere to go; any existing properties are replaced.
                nf.UploadProperties = new UploadFieldProperties();
                nf.UploadProperties.MetaData.Instructions = "Select the company name in your document";
                nf.UploadProperties.MetaData.ExternalLink = "http://www.vendor.example";
                nf.UploadProperties.MetaData.ExternalLinkLabel = "Click for more information";
                query.SelectedFields.Add(nf);
            }
            foreach (var nf in filters)
            {
                // Sample filters are attached to the data source, not added to the query directly.
                dataSource.AddFilter(nf);
            }

            query.AddDataSource(dataSource);


            var uploadQuery = new NewUploadQuery();
            var uploadTemplate = new UploadQueryTemplate(query);
            uploadQuery.UploadTemplates.Add(uploadTemplate);

            uploadQuery.Title = "Update AX Credit Limits";
            uploadQuery.MetaData.Instructions = "This upload will submit updated credit limits for selected customers into Microsoft Dynamics\r\n\r\nClick on the Run/Play button to upload";
            uploadQuery.MetaData.ExternalLink = "http://www.vendor.example";
            uploadQuery.MetaData.ExternalLinkLabel = "Click for more information";

            // Update makes Load set IsShowFilters and build filter nodes; SampleFields later sets
            // the flag to false after Load, so its filter nodes still exist but the flag hides
            // them.
            uploadQuery.UploadType = UploadQueryType.Update;
            vm.Load(uploadQuery);
            return vm;
        }
        #endregion

        public RelayCommand BrowseExternalCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Runs only when HasExternalLink is true, because the command's CanExecute
                        // checks it.
                        System.Diagnostics.Process.Start(UploadQuery.MetaData.ExternalLink);
                    }
                    catch (Exception e)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to browse external link", e);
                    }
                }, () => HasExternalLink);
            }
        }

        public bool HasExternalLink
        {
            get
            {
                // A null query or a whitespace-only link counts as no link.
                return UploadQuery != null && !string.IsNullOrWhiteSpace(UploadQuery.MetaData.ExternalLink);
            }
        }

        public RelayCommand BackCommand { get; set; }
        public NewUploadQuery UploadQuery
        {
            get { return _uploadQuery; }
            set { Set(() => UploadQuery, ref _uploadQuery, value); }
        }
        public void Load(NewUploadQuery uploadQuery)
        {
            UploadQuery = uploadQuery;
            // This flag is computed before the loop because it decides whether filter nodes are
            // built at all.
            IsShowFilters = UploadQuery.UploadType == UploadQueryType.Update || UploadQuery.UploadType == UploadQueryType.FindReplace;

            // Clearing first makes a second Load replace the nodes rather than append to them.
            Fields.Clear();
            Filters.Clear();

            foreach (var uploadTemplate in UploadQuery.UploadTemplates)
            {
                foreach (var fieldItem in uploadTemplate.UploadFields)
                {
                    // Hidden fields get no node, so the user cannot enter values for them at
                    // runtime.
                    if (!fieldItem.StyleProperties.IsVisible)
                        continue;

                    // The lambda captures this iteration's field and template, so each node's
                    // lookup uses its own field and that template's connection name;
                    // Callback.Atlas is read when the lookup runs, not when the node is built.
                    Fields.Add(new UploadRuntimeFieldNode(fieldItem, Atlas, (valueEditor) =>
                    {
                        UploadValueEditor.LookupValue(Callback.Atlas, UploadQuery, fieldItem, valueEditor,
                            uploadTemplate.Query.Connection.Name);
                    }));
                }
                // For other upload types, Filters stays empty.
                if (IsShowFilters)
                {
                    foreach (var filter in uploadTemplate.Query.Filters)
                    {
                        UploadRuntimeFilterNode node = new UploadRuntimeFilterNode(Atlas, filter, UploadQuery);
                        Filters.Add(node);

                    }
                }
            }
            // Both properties are computed and have no change notification of their own, so they
            // are raised here after the collections change.
            RaisePropertyChanged(() => HasExternalLink);
            RaisePropertyChanged(() => HasFields);
        }
        public bool IsShowFilters
        {
            get => _IsShowFilters;
            set => Set(() => IsShowFilters, ref _IsShowFilters, value);
        }

        public ObservableCollection<UploadRuntimeFilterNode> Filters => _filters;

        /// <summary>
        /// Private pass-through to the callback's controller; null when there is no callback.
        /// </summary>
        private IAtlasController Atlas
        {
            get
            {
                if (Callback == null)
                    return null;

                return Callback.Atlas;
            }
        }
        public ObservableCollection<UploadRuntimeFieldNode> Fields => _fields;
        /// <summary>
        /// True if there is at least one field node or at least one filter node.
        /// </summary>
        public bool HasFields => Fields.Any() || Filters.Any();
        public RelayCommand RunCommand
        {
            get
            {
                // A new command is created on each read, and its CanExecute asks the builder
                // whether the current query can be built.
                return new RelayCommand(() =>
                {
                    try
                    {
                        var uploadQuery = new NewUploadQueryBuilder(Atlas).BuildQuery(UploadQuery);
                        Callback.RunUpload(uploadQuery);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to run upload", e);
                    }
                }, () => NewUploadQueryBuilder.CanBuildUploadQuery(Atlas, UploadQuery));
            }
        }

        public HelpViewModel Help { get; set; }
    }
}
