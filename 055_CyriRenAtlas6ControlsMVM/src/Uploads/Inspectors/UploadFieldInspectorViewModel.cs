/*
 * Backs the data tab of an upload inspector. It turns each template of an upload query into an
 * UploadFieldTemplateGroup and keeps the groups in Templates, which the base class reads as one
 * flat list of editable fields. LoadQuery must run before RemoveField or AddFieldFromAddMore,
 * because both act on the loaded UploadQuery through the group's underlying template. The groups
 * call back into this object as IFieldTemplateGroupCallback: edits go to the base EditField, while
 * popups and the add-more navigation are forwarded to the owning inspector. Three static samples
 * build filled instances with a null controller and a null inspector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    public class UploadFieldInspectorViewModel : Atlas6.Controls.MVM.Inspectors.InspectorEditFieldsViewModelBase, IFieldTemplateGroupCallback
    {
        public UploadFieldInspectorViewModel(IAtlasController atlas, UploadInspectorViewModel inspector):base(atlas, inspector,
            Atlas6.Controls.MVM.Inspectors.InspectorTab.Data)
        {
            // Kept here as well as in the base class, since ShowPopup and AddMoreNavigation read
            // it directly.
            Inspector = inspector;
        }
        /// <summary>
        /// Null until LoadQuery runs, except in SampleTableUniqueFields, which sets it in an object
        /// initializer.
        /// </summary>
        public NewUploadQuery UploadQuery { get; private set; }

        /// <summary>
        /// One untitled group holding every sample field, each node created already selected, with
        /// no query, template or callback.
        /// </summary>
        public static UploadFieldInspectorViewModel SampleTable
        {
            get
            {
                try
                {
                    var vm = new UploadFieldInspectorViewModel(null, null);
                    NewDataSource dataSource;
                    List<NewField> fields;
                    List<NewFilter> filters;
                    NewField.CreateSampleCustTable(out dataSource, out fields, out filters);
                    var t = new UploadFieldTemplateGroup("Template", null, null, null) { ShowTitle = false, DataSource = dataSource };
                    t.Fields.AddRange(fields.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true}));
                    vm.Templates.Add(t);
                    return vm;
                }
                catch (Exception ex)
                {
                    // Wraps the failure in a plain Exception whose message is the original's full
                    // text, stack trace included.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static UploadFieldInspectorViewModel SampleTableUniqueFields
        {
            get
            {
                try
                {
                    // An Update upload on a sample connection; the private UploadQuery setter is
                    // reachable from this initializer because the code runs inside the class.
                    var vm = new UploadFieldInspectorViewModel(null, null)
                    {
                        UploadQuery = new NewUploadQuery()
                        {
                            Connection = NewDataConnection.Create(ServiceViewModel.CreateSample(DataPlatform.OracleFusion, "localhost")),
                            UploadType = UploadQueryType.Update
                        }
                    };
                    NewDataSource dataSource;
                    List<NewField> fields;
                    List<NewFilter> filters;
                    NewField.CreateSampleCustTable(out dataSource, out fields, out filters);
                    var t = new UploadFieldTemplateGroup("Template", null, null, null) { ShowTitle = false, DataSource = dataSource };
                    // ToList makes Take and Skip split the same node instances: with fields A, B,
                    // C and D, A and B become unique fields and C and D regular fields.
                    var fieldNodes = fields.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }).ToList();
                    t.UniqueFields.AddRange(fieldNodes.Take(2));
                    t.Fields.AddRange(fieldNodes.Skip(2));
                    vm.Templates.Add(t);
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Two titled groups, Header built from CreateSampleCustTable and Lines from
        /// CreateSampleCustTrans; the second out call overwrites the same locals after the first
        /// group has taken its fields.
        /// </summary>
        public static UploadFieldInspectorViewModel SampleJournal
        {
            get
            {
                try
                {
                    var vm = new UploadFieldInspectorViewModel(null, null);
                    NewDataSource dataSource;
                    List<NewField> fields;
                    List<NewFilter> filters;
                    NewField.CreateSampleCustTable(out dataSource, out fields, out filters);
                    var t = new UploadFieldTemplateGroup("Header", null, null, null) { Title = "Journal Header", ShowTitle = true, DataSource = dataSource };
                    t.Fields.AddRange(fields.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }));
                    NewField.CreateSampleCustTrans(out dataSource, out fields, out filters);
                    var l = new UploadFieldTemplateGroup("Lines", null, null, null) { Title = "Journal Lines", ShowTitle = true, DataSource = dataSource };
                    l.Fields.AddRange(fields.Select(f => new UploadFieldNode(null, null, f) { Name = f.Name, IsSelected = true }));
                    vm.Templates.Add(t);
                    vm.Templates.Add(l);
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds the new groups in a local list first and swaps them into Templates only at the
        /// end.
        /// </summary>
        public void LoadQuery(NewUploadQuery query)
        {
            UploadQuery = query;

            var uploadTemplates = new List<UploadFieldTemplateGroup>();
            for (int i = 0; i < UploadQuery.UploadTemplates.Count; i++)
            {
                var template = UploadQuery.UploadTemplates[i];
                // Group names come from the index, for example template0 and template1; passing
                // this makes the view model the group's callback.
                var t = new UploadFieldTemplateGroup("template" + i, UploadQuery, template, this);
                if (query.UploadType == UploadQueryType.Journal)
                {
                    t.ShowTitle = true;
                    // For a Journal query the first template is the header and every later one a
                    // line, so three templates get header, line, line.
                    if (i == 0)
                    {
                        t.Title = AtlasLabel.Instance.JournalHeader;
                    }
                    else
                    {
                        t.Title = AtlasLabel.Instance.JournalLine;
                    }
                }

                uploadTemplates.Add(t);
            }

            switch (UploadQuery.UploadType)
            {
                case UploadQueryType.Journal:
                    // Sets the first two titles again; this indexing needs a Journal query to have
                    // at least two templates.
                    uploadTemplates[0].Title = AtlasLabel.Instance.JournalHeader;
                    uploadTemplates[1].Title = AtlasLabel.Instance.JournalLine;
                    break;
                case UploadQueryType.Append:
                    break;
                case UploadQueryType.Update:
                    break;
                case UploadQueryType.FindReplace:
                    break;
            }

            // Templates is touched only after every group is built, so if building throws, the
            // previous groups stay in place.
            Templates.Clear();
            Templates.AddRange(uploadTemplates);
        }

        public UploadFieldTemplateGroup PrimaryTemplate
        {
            get
            {
                // Null when no templates are loaded.
                return Templates.FirstOrDefault();
            }
        }

        private readonly ObservableCollection2<UploadFieldTemplateGroup> _templates = new ObservableCollection2<UploadFieldTemplateGroup>();
        public ObservableCollection2<UploadFieldTemplateGroup> Templates
        {
            get
            {
                return _templates;
            }
        }

        public UploadInspectorViewModel Inspector
        {
            get;
            set;
        }

        protected override List<IEditField> GetEditFields()
        {
            // Ordered template by template, with each template's unique fields ahead of its
            // regular fields.
            return Templates.SelectMany(t => t.UniqueFields.Concat(t.Fields)).Cast<IEditField>().ToList();
        }

        public void OnBrowseMainTable(NewField field)
        {
            throw new NotImplementedException("Main table browsing is not supported");
        }

        public void OnEditProperties(UploadFieldTemplateGroup template, UploadFieldNode fieldNode)
        {
            EditField(fieldNode);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Inspector.ShowPopup(parameter);
        }

        public void RemoveField(UploadFieldTemplateGroup template, NewField field)
        {
            // Acts on the group's underlying template rather than the group, and needs UploadQuery
            // to be loaded.
            UploadQuery.RemoveField(template.Template, field);
        }

        public void AddFieldFromAddMore(UploadFieldTemplateGroup template, NewField field)
        {
            // Passes the base class's controller along with the group's underlying template.
            UploadQuery.AddField(Atlas, template.Template, field);
        }

        public void OnBrowseFieldTable(NewField field)
        {
        }

        public Atlas6.Controls.MVM.Common.Navigation AddMoreNavigation
        {
            // Read straight from the owning inspector, so this needs a non-null Inspector.
            get { return Inspector.AddMoreNavigation; }
        }
    }
}
