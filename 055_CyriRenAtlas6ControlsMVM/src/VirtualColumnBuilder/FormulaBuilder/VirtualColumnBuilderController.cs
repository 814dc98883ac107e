/*
 * Holds the state behind the virtual column builder dialog: the active editor, the current mode,
 * the loaded fields and their UI views, and the validation error shown to the user. Changes to the
 * mode from a binding go to the service, while SetEditorMode is what actually stores the new mode
 * and tells the active editor about it. LoadFields replaces both field collections together, so
 * the views always match the fields. OKCommand asks the active editor for an error, and it closes
 * the dialog and invokes the callback only when there is none.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public class VirtualColumnBuilderController : ViewModelBase
    {
        private IVirtualColumnEditor _editor;
        public IVirtualColumnEditor Editor
        { 
            get { return _editor; }
            set { Set(() => this.Editor, ref _editor, value); }
        }

        private EditorMode _mode;
        private ObservableCollection<OutputFieldNodeView> _availableFields;
        private ObservableCollection<OutputFieldNode> _fields = new ObservableCollection<OutputFieldNode>();

        

        /// <summary>
        /// Order matters here: Editor must be set before SetEditorMode, because SetEditorMode calls
        /// Editor.OnEditorModeChanged; the editor first sees the default EditorMode value as the
        /// old mode.
        /// </summary>
        public VirtualColumnBuilderController(string title, IFactory factory, IVirtualColumnBuilderActions service, IList<EditorModeViewModel> modes)
        {
            this.Title = title;
            this.Factory = factory;
            this.Service = service;
            this.Modes = modes;

            Editor = factory.CreateTextFormulaEditor(this);
            
            SetEditorMode(EditorMode.Text);
        }

        public string Title { get; set; }

        private IFactory Factory
        {
            get;
        }

        private IVirtualColumnBuilderActions Service
        {
            get;
        }

        public EditorMode Mode
        {
            get
            {
                return _mode;
            }
            // The setter stores nothing itself. It passes the request to the service, and _mode
            // changes only when SetEditorMode runs.
            set
            {
                Service.ChangeBuilderMode(this, value);
            }
        }

        public void SetEditorMode(EditorMode value)
        {
            // The old value is read before Set overwrites _mode. OnEditorModeChanged is called
            // even when the value is unchanged, although Set raises PropertyChanged only when the
            // value differs.
            EditorMode oldValue = _mode;
            Set(() => this.Mode, ref _mode, value);
            Editor.OnEditorModeChanged(oldValue, value);
        }

        [ExcludeFromCodeCoverage]
        public static VirtualColumnBuilderController Sample
        {
            get
            {
                // Creates a design-time builder: null and true are passed to the factory, and the
                // builder, service and application state all come from that factory.
                var factory = CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Factory.CreateVirtualColumnFactory(null, new ApplicationState(), true);
                VirtualColumnBuilderController builder = factory.GetVirtualColumnBuilder();
                InitializeSample(builder, factory.Service(), factory.ApplicationState());
                return builder;
            }
        }

        [ExcludeFromCodeCoverage]
        public static void InitializeSample(VirtualColumnBuilderController builder, IVirtualColumnBuilderActions service, ApplicationState state)
        {
            service.LoadFields(builder, OutputFieldNode.GetSamples(state));
            // Loads the sample fields first, so the formula is loaded with those fields already in
            // place.
            service.LoadAtlasFormula(builder, "'[C0]+%() %[C0]{dd/mm/yy}+[C1]-%[C2] %([C4]+[C1]) [C1]'");
        }

        public ObservableCollection<OutputFieldNode> Fields
        {
            // If the collection was set to null, an empty one is created, so callers never get
            // null from this property.
            get { return _fields ?? (_fields = new ObservableCollection<OutputFieldNode>()); }
            set { Set(() => this.Fields, ref _fields, value); }
        }

        public ObservableCollection<OutputFieldNodeView> AvailableFields
        {
            get { return _availableFields ?? (_availableFields = new ObservableCollection<OutputFieldNodeView>()); }
            set { Set(() => this.AvailableFields, ref _availableFields, value); }
        }

        public void LoadFields(IEnumerable<OutputFieldNode> fields)
        {
            // New collections are assigned, not the old ones refilled, so bindings are notified
            // through PropertyChanged on Fields and AvailableFields.
            Fields = new ObservableCollection<OutputFieldNode>(fields);
            // Each field gets a view created by the factory, in the same order as Fields.
            AvailableFields = new ObservableCollection<OutputFieldNodeView>(Fields.Select(f => Factory.CreateOutputFieldNodeView(this, f)));
        }

        public RelayCommand OKCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Validation runs at the moment the command executes, and the result is always
                    // stored, which also clears an earlier error when the editor now returns null.
                    string error = Editor.GetError();
                    Error = error;

                    if (!HasError)
                    {
                        // The dialog result is set and the callback runs only when Error is null,
                        // empty or whitespace.
                        DialogResult = true;
                        OKCallback?.Invoke();
                    }
                });
            }
        }

        public Visibility ErrorVisibility
        {
            get
            {
                if (!HasError)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Whitespace-only text does not count as an error, so an editor that returns " " lets OK
        /// proceed.
        /// </summary>
        private bool HasError
        {
            get { return !string.IsNullOrWhiteSpace(Error); }
        }

        private string _Error;
        public string Error
        {
            get { return _Error; }
            set
            {
                Set(() => this.Error, ref _Error, value);
                // HasError and ErrorVisibility are computed from Error, so change notifications
                // for both are raised by hand after every assignment.
                RaisePropertyChanged(() => this.HasError);
                RaisePropertyChanged(() => this.ErrorVisibility);
            }
        }


        public Action OKCallback
        {
            get;
            set;
        }

        public bool DialogResult { get; set; }

        public IList<EditorModeViewModel> Modes { get; set; }

        /// <summary>
        /// Computed from IsShowColumnLabelEditor, which raises no change notification, so the value
        /// is picked up when the binding reads it.
        /// </summary>
        public Visibility ColumnLabelVisibility
        {
            get
            {
                if (!IsShowColumnLabelEditor)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public bool IsShowColumnLabelEditor { get; set; }

        private string _columnLabel;
        public string ColumnLabel
        {
            get
            { return _columnLabel; }
            set
            { Set(() => this.ColumnLabel, ref _columnLabel, value); }
        }
    }
}
