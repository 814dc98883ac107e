/*
 * View model for the calculation query snippet attached to an upload field: it reports whether one
 * is set, shows its title and a preview, and lets the user pick or clear it through the callback.
 * It watches the field for changes to the snippet property through the weak
 * PropertyChangedEventManager. Each change, pick or clear then runs through UpdateEditor, which
 * reloads the preview and raises change notifications for the title and for HasCalculationQuery.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public class EditReferenceQueryViewModel : ViewModelBase
    {
        /// <summary>
        /// Empty when no snippet is set, "(Untitled snippet)" when the snippet has no LastFileName,
        /// and otherwise the file name without folder or extension, so a LastFileName of
        /// "C:\q\Sales.xml" gives "Sales".
        /// </summary>
        public string CalculationQueryTitle
        {
            get
            {
                var result = string.Empty;

                if (HasCalculationQuery)
                {
                    result = "(Untitled snippet)";
                    var snippet = this.Field.UploadProperties.CalculationQuerySnippet;
                    if (!string.IsNullOrEmpty(snippet.LastFileName))
                    {
                        result = Path.GetFileNameWithoutExtension(snippet.LastFileName);
                    }
                }

                return result;
            }
        }

        public bool HasCalculationQuery
        {
            get
            {
                // A null Field gives false; a non-null Field must carry non-null UploadProperties,
                // or this getter throws.
                return Field != null && Field.UploadProperties.CalculationQuerySnippet != null;
            }
        }

        private SnippetPreviewViewModel _preview;

        public EditReferenceQueryViewModel(IAtlasController atlas, NewField field, IEditReferenceQueryCallback callback)
        {
            this.Atlas = atlas;
            this.Field = field;
            this.Callback = callback;

            if (field != null)
            {
                // The handler is registered only when a field is given, and it fires only for the
                // property name taken from the expression.
                PropertyChangedEventManager.AddHandler(field, OnRefQueryChanged, GetPropertyName(() => field.UploadProperties.CalculationQuerySnippet));
            }

            // Preview must exist before UpdateEditor runs, because UpdateEditor calls into it.
            this.Preview = new SnippetPreviewViewModel(Atlas);

            UpdateEditor();
        }

        private void OnRefQueryChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => HasCalculationQuery);
            UpdateEditor();
        }

        private void UpdateEditor()
        {
            // The preview is cleared first, so a removed snippet leaves an empty preview rather
            // than the previous one.
            Preview.LoadSnippet(null);
            if (HasCalculationQuery)
            {
                var snippet = this.Field.UploadProperties.CalculationQuerySnippet;
                Preview.LoadSnippet(SnippetNode.Create(snippet.LastFileName, snippet));
            }
            this.RaisePropertyChanged(() => CalculationQueryTitle);
            this.RaisePropertyChanged(() => HasCalculationQuery);
        }

        public IAtlasController Atlas { get; set; }
        public NewField Field { get; set; }

        public IEditReferenceQueryCallback Callback { get; set; }

        /// <summary>
        /// The sample field gets fresh UploadProperties with no snippet, so HasCalculationQuery is
        /// false, and the preview is then replaced with sample content.
        /// </summary>
        public static EditReferenceQueryViewModel Sample
        {
            get
            {
                try
                {
                    NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields, out List<NewFilter> filters);

                    NewQuery query = new NewQuery();
                    query.AddDataSource(ds);
                    query.AddField(fields.First());
                    ds.Filters.AddRange(filters);

                    NewClientQuery clientQuery = new NewClientQuery();
                    clientQuery.Queries.Add(query);

                    var fieldSample = fields[1];
                    fieldSample.UploadProperties = new UploadFieldProperties();

                    EditReferenceQueryViewModel vm = new EditReferenceQueryViewModel(null, fieldSample, null);
                    vm.Preview = SnippetPreviewViewModel.Sample;
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public RelayCommand PickSnippetCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The callback receives a continuation and decides when, or whether,
                        // OnSnippetSelected runs.
                        this.Callback.PickReferenceFieldSnippet((snippet) => OnSnippetSelected(snippet));
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to pick calculation query snippet", ex);
                    }
                });
            }
        }

        private void OnSnippetSelected(AtlasSnippet snippet)
        {
            // A null selection keeps the current snippet, but the editor is still refreshed.
            if (snippet != null)
            {
                this.Field.UploadProperties.CalculationQuerySnippet = snippet;
            }
            UpdateEditor();
        }

        public SnippetPreviewViewModel Preview
        {
            get { return _preview; }
            set { Set(() => Preview, ref _preview, value); }
        }

        public RelayCommand ClearCalculationQueryCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Removing the snippet and calling UpdateEditor leaves the title empty and
                        // the preview cleared.
                        this.Field.UploadProperties.CalculationQuerySnippet = null;
                        UpdateEditor();
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to clear calculation query", ex);
                    }
                });
            }
        }
    }
}
