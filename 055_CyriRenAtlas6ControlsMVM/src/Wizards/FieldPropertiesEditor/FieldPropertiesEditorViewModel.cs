/*
 * View model behind the field properties editor dialog. It holds the one active node editor, moves
 * between fields through Navigation, and serves as callback for filter and field nodes: picking a
 * range, looking up filter values and browsing a table. SetActiveEditor swaps the editor and can
 * carry the selected tab across when the old and new editors are of the same kind. Browsing closes
 * the dialog through CloseRequest before handing the field or filter to the host's action, and
 * failures are reported through Atlas.ShowErrorMessage instead of propagating. The static sample
 * properties build instances with a null controller, which the constructor accepts only in design
 * mode.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor
{
    public class FieldPropertiesEditorViewModel : ViewModelBase, IViewModelDialog, IEditFilterNodeCallback, IEditFieldNodeCallback
    {
        private IAtlasController Atlas { get; set; }
        private EditFieldNodeBase _active;
        private IFieldPropertiesEditorNavigation _navigation;

        public FieldPropertiesEditorViewModel(IAtlasController atlas)
        {
            this.Atlas = atlas;

            // The null check is skipped in the designer so that the sample properties can pass a
            // null controller.
            if (!IsInDesignMode && Atlas == null)
            {
                throw new NullReferenceException("Atlas cannot be null");
            }
        }

        public IFieldPropertiesEditorNavigation Navigation
        {
            get { return _navigation; }
            set { Set(() => Navigation, ref _navigation, value); }
        }

        public Action<NewField> BrowseFieldTableAction { get; set; }
        /// <summary>
        /// Browsing the field table is offered only when the host has assigned
        /// BrowseFieldTableAction.
        /// </summary>
        bool IEditFieldNodeCallback.CanBrowseFieldTable(EditFieldNode fieldNode)
        {
            return this.BrowseFieldTableAction != null;
        }

        public Action<NewFilter> BrowseFilterTableAction { get; set; }
        /// <summary>
        /// Same rule for filters: browsing is available only once BrowseFilterTableAction is
        /// assigned.
        /// </summary>
        bool IEditFilterNodeCallback.CanBrowseFilterTable(EditFilterNode filterNode)
        {
            return this.BrowseFilterTableAction != null;
        }

        public EditFieldNodeBase Active
        {
            get { return _active; }
            set
            {
                // Setting Active from a binding always keeps the current tab where possible.
                SetActiveEditor(value, retainActiveTab: true);
            }
        }

        /// <summary>
        /// Set returns false when the same instance is assigned again, so nothing changes and no
        /// notification is raised in that case. With retainActiveTab, ActiveTabIndex is copied only
        /// when both editors are CompositeFieldNode or both are EditUploadFieldNode. For example,
        /// moving from one composite on tab 2 to another composite leaves the user on tab 2, while
        /// moving from a composite to an upload node keeps the upload node's own index.
        /// </summary>
        public void SetActiveEditor(EditFieldNodeBase editor, bool retainActiveTab)
        {
            // Captured before Set overwrites _active, because the old tab index is needed
            // afterwards.
            var oldEditor = _active;

            if (Set(() => Active, ref _active, editor))
            {
                if (retainActiveTab)
                {
                    // reasign the tab index for composite field
                    if (oldEditor is CompositeFieldNode && _active is CompositeFieldNode)
                    {
                        (_active as CompositeFieldNode).ActiveTabIndex = (oldEditor as CompositeFieldNode).ActiveTabIndex;
                    }

                    if (oldEditor is EditUploadFieldNode && _active is EditUploadFieldNode)
                    {
                        (_active as EditUploadFieldNode).ActiveTabIndex = (oldEditor as EditUploadFieldNode).ActiveTabIndex;
                    }
                }
            }
        }

        public event Action CloseRequest;
        private void Close()
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = this.CloseRequest;
            if (handler != null)
            {
                handler.Invoke();
            }
        }

        public Action HideAction { get; set; }
        public Action UnhideAction { get; set; }

        public RelayCommand NextCommand
        {
            // A new command is built on each read. It can execute only while Navigation is set,
            // and an exception from Next is shown to the user instead of escaping the command.
            get { return new RelayCommand(() => { try { Navigation.Next(); } catch (Exception ex) { Atlas.ShowErrorMessage("Failed to navigate to next field", ex); } }, () => Navigation != null); }
        }

        public RelayCommand PreviousCommand
        {
            get { return new RelayCommand(() => { try { Navigation.Back(); } catch (Exception ex) { Atlas.ShowErrorMessage("Failed to navigate to previous field", ex); } }, () => Navigation != null); }
        }

        /// <summary>
        /// The host window is hidden while the user picks a range and shown again afterwards. If
        /// picking or the callback throws, the window is still shown again.
        /// </summary>
        public void OnPick(string title, Action<string> pickCallback)
        {
            try
            {
                if (HideAction != null)
                {
                    HideAction();
                }

                // The picked value goes to the callback as returned, even when empty; the callback
                // decides whether to use it.
                string value = Atlas.Core.PickRange(title);
                pickCallback(value);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to show pick for filter", ex);
            }
            finally
            {
                if (UnhideAction != null)
                {
                    UnhideAction();
                }
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Only the current editor is cleaned up here.
            if (Active != null)
            {
                Active.Cleanup();
            }
        }

        #region "Sample Data"    
        public static FieldPropertiesEditorViewModel SampleString
        {
            get
            {
                try
                {
                    return CreateSample("String");
                }
                catch (Exception ex)
                {
                    // Rewrapping with ex.ToString() as the message puts the inner type and stack
                    // trace into the text that the designer shows.
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static FieldPropertiesEditorViewModel SampleReal
        {
            get
            {
                try
                {
                    return CreateSample("Real");
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static FieldPropertiesEditorViewModel SampleDate
        {
            get
            {
                try
                {
                    return CreateSample("DateTime");
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static FieldPropertiesEditorViewModel SampleStyle
        {
            get
            {
                try
                {
                    // Uses the first sample field and the first sample filter, both marked as
                    // existing, together with a style node for the same field.
                    NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields, out List<NewFilter> filters);
                    var field = fields[0];
                    var criteria = filters[0];
                    var fieldNodeSample = new EditFieldNode(null, field, null, null)
                    {
                        IsFieldExists = () => true
                    };
                    var criteriaNodeSample = new EditFilterNode(null, criteria, null, null)
                    {
                        IsFieldExists = () => true
                    };
                    var styleTooEditNode = new EditFieldStyleNode(null, null, field);
                    // The composite takes the field node's label as its own, and its three child
                    // editors appear as its tabs.
                    var group = new CompositeFieldNode(fieldNodeSample.Label, new EditFieldNodeBase[] { fieldNodeSample, criteriaNodeSample, styleTooEditNode });
                    var vm = new FieldPropertiesEditorViewModel(null);
                    vm.SetActiveEditor(group, retainActiveTab: false);
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static FieldPropertiesEditorViewModel SampleFilter
        {
            get
            {
                try
                {
                    return CreateSample("String", isField: false);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Builds six fields or filters over one sample data source, all using this editor as
        /// callback, then activates the first whose Type equals the requested type exactly. "Real"
        /// selects AmountMST and "DateTime" selects TransDate, not modifiedDate, whose type is
        /// "Date". With no match, Find returns null, and Set leaves Active unchanged because it is
        /// already null.
        /// </summary>
        private static FieldPropertiesEditorViewModel CreateSample(string type, bool isField = true)
        {
            var ds = NewDataSource.CreateSample("CustTrans", "Customer Transactions");
            string[][] realFields = new[] {
                new[] { "AccountNum", "Customer Account", "String" },
                new[] { "AmountMST", "Amount", "Real" },
                new[] { "Qty", "Quantity", "Integer" },
                new[] { "RecId", "Record Id", "Int64" },
                new[] { "modifiedDate", "Modified Date", "Date" },
                new[] { "TransDate", "Transaction Date", "DateTime" }
            };

            var fieldEditor = new FieldPropertiesEditorViewModel(atlas: null);

            EditFieldNodeBase activeNode;
            if (isField)
            {
                // Each field row maps to name, label and type in that order before it is wrapped
                // in a node.
                var nodes = realFields
                        .Select(f => new NewField(ds) { Name = f[0], SystemLabel = f[1], Type = f[2] }).ToList()
                        .Select(f => new EditFieldNode(null, f, fieldEditor, null)).ToList();

                activeNode = nodes.Find(f => f.Info.Type.Equals(type));
            }
            else
            {
                var nodes = realFields
                    .Select(f => new NewFilter(ds) { Name = f[0], Label = f[1], Type = f[2] }).ToList()
                    .Select(f => new EditFilterNode(null, f, fieldEditor, null)).ToList();

                activeNode = nodes.Find(f => f.Filter.Type.Equals(type));
            }

            fieldEditor.SetActiveEditor(activeNode, retainActiveTab: false);
            return fieldEditor;
        }

        /// <summary>
        /// Design-time set of nodes covering existing and missing fields and filters, all allowing
        /// add and remove.
        /// </summary>
        public class FieldSample
        {
            public EditFieldNode NonExist { get; set; }
            public EditFieldNode StringField { get; set; }
            public EditFieldNode NumberField { get; set; }
            public EditFieldNode DateField { get; set; }
            public EditFilterNode Filter { get; set; }
            public EditFilterNode FilterNonExist { get; set; }

            public FieldSample()
            {
                var ds = NewDataSource.CreateSample("CustTrans", "Customer Transactions");

                Func<string, string, Type, EditFieldNode> createField = new Func<string, string, Type, EditFieldNode>((name, label, type) =>
                {
                    // The CLR type is converted through TypeUtil.DataType, unlike CreateSample,
                    // which assigns type names directly.
                    var node = new EditFieldNode(null, new NewField(ds) { Name = name, CustomDisplayLabel = label, Type = TypeUtil.DataType(type) }, null, null);
                    node.IsFieldExists = () => true;
                    node.CanAddRemove = true;
                    return node;
                });

                StringField = createField("AccountNum", "Customer Account", typeof(string));
                NumberField = createField("AmountMST", "Amount", typeof(decimal));
                DateField = createField("TransDate", "Transactio date", typeof(decimal));
                NonExist = createField("AccountNum", "Customer account", typeof(string));
                // Overrides the true set by createField so that this node shows the missing-field
                // state.
                NonExist.IsFieldExists = () => false;

                Filter = new EditFilterNode(null, new NewFilter(ds) { Name = "AccountNum", Label = "Customer account", }, null, null) { IsFieldExists = () => true, CanAddRemove = true };
                FilterNonExist = new EditFilterNode(null, new NewFilter(ds) { Name = "AccountNum", Label = "Customer account", }, null, null) { IsFieldExists = () => false, CanAddRemove = true };
            }
        }

        /// <summary>
        /// Builds a fresh set of nodes on every read.
        /// </summary>
        public static FieldSample Sample => new FieldSample();
        #endregion

        public void OnPick(EditFilterNode node)
        {
            try
            {
                // The filter's label serves as the pick title, and an empty or null pick leaves
                // the existing criteria unchanged, so cancelling keeps the old value.
                OnPick(node.Label, (value) =>
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        node.Criteria = value;
                    }
                });
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to show pick for filter", ex);
            }
        }

        public void OnLookupFilter(EditFilterNode filterNode)
        {
            try
            {
                string table = string.Empty;
                // Cleared before the lookup is built, so if CreateForFilter throws, the node holds
                // no lookup instead of a stale one from an earlier call.
                filterNode.FieldLookupDetails = null;

                var criteria = filterNode.Filter;
                // An empty table name is passed along with the filter.
                var lookup = FieldLookupViewModel.CreateForFilter(Atlas, table, criteria);

                filterNode.FieldLookupDetails = lookup;
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to lookup filter value", ex);
            }
        }

        public void OnBrowseFilterTable(EditFilterNode filterNode)
        {
            try
            {
                // The dialog closes first, then the host receives the underlying filter; if no
                // action is assigned, only the close happens.
                Close();
                this.BrowseFilterTableAction?.Invoke(filterNode.Filter);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to browse filter's table", ex);
            }
        }

        public void OnBrowseFieldTable(EditFieldNode fieldNode)
        {
            try
            {
                // Same order for fields: close, then hand the node's NewField to the host's
                // action, if one is assigned.
                Close();
                this.BrowseFieldTableAction?.Invoke(fieldNode.Info);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to browse field's table", ex);
            }
        }
    }
}
