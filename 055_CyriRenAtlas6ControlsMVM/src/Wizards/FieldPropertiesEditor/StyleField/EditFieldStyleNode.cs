/*
 * Provides the STYLE tab node of the field properties editor for one output field, together with a
 * row type for the per-group total check boxes shown under it. The node edits the field's
 * StyleProperties directly: total aggregation and the matrix total row and column. From the
 * aggregation, HasReportGroup and the checked state of GroupTotals it works out which total
 * options to show. Each FieldStyleNodeGroupTotal stores its checked state in a NewReportGroupTotal
 * and, when the user changes it, calls back into its owning node, which keeps the checks
 * contiguous from the left and re-raises all properties. The static Sample properties build nodes
 * from NewField sample data with no callback or controller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField
{
    public class EditFieldStyleNode : EditFieldNodeBase
    {
        /// <summary>
        /// A null atlas leaves Help unset; every static sample below relies on this by passing null
        /// for both the callback and atlas.
        /// </summary>
        public EditFieldStyleNode(
            IEditFieldStyleNodeCallback callback, IAtlasController atlas, IOutputField field)
        {
            Callback = callback;
            Atlas = atlas;
            if (Atlas != null) Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.StyleProperties);
            Info = field;
        }

        private IEditFieldStyleNodeCallback Callback { get; set; }
        private IAtlasController Atlas { get; set; }
        public IOutputField Info { get; set; }

        public override string Label => Info.DisplayLabel;

        /// <summary>
        /// Only a NewField can be missing; any other IOutputField reports false.
        /// </summary>
        public override bool IsMissing => (Info as NewField)?.IsMissing == true;

        /// <summary>
        /// Uses the same cast as IsMissing, so an output that is not a NewField always gives an
        /// empty message.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                NewField field = Info as NewField;
                return field?.IsMissing == true
                    ? string.Format(EditFieldNodeBase.MISSING_FIELD_ERROR_TEMPLATE,
                        field.Name,
                        field.DataSource.Name)
                    : string.Empty;
            }
        }

        public override string TabTitle => "STYLE";

        public Aggregation TotalAggregation
        {
            get { return Info.StyleProperties.TotalAggregation; }
            set
            {
                Info.StyleProperties.TotalAggregation = value;
                // Notify everyone downward that I changed because the effect extends to child node.
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Order matters: OnTotalGroupCheckChanged treats the position of each row as its place
        /// from left to right.
        /// </summary>
        private readonly ObservableCollection<FieldStyleNodeGroupTotal> _groupTotals
            = new ObservableCollection<FieldStyleNodeGroupTotal>();

        public ObservableCollection<FieldStyleNodeGroupTotal> GroupTotals => _groupTotals;

        /// <summary>
        /// Takes the first sample field as the styled field and the next, up to three, as group
        /// total rows. These rows have no owning node and no NewReportGroupTotal behind them.
        /// </summary>
        public static EditFieldStyleNode Sample
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                EditFieldStyleNode style = new EditFieldStyleNode(null, null, fields[0]);
                style.GroupTotals.AddRange(fields.Skip(1).Take(3)
                    .Select(f => new FieldStyleNodeGroupTotal(f.DisplayLabel, null, null)));
                return style;
            }
        }

        /// <summary>
        /// Changes the first sample field's chart style so its type can be switched among column,
        /// bar and area before wrapping it.
        /// </summary>
        public static EditFieldStyleNode SampleChart
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                NewField field = fields[0];
                field.StyleProperties.ChartStyle.SupportedTypes = new ObservableCollection2<SeriesType>
                    { SeriesType.Column, SeriesType.Bar, SeriesType.Area };
                field.StyleProperties.ChartStyle.CanChangeType = true;
                return new EditFieldStyleNode(null, null, field) { StyleType = FieldStyleType.Chart };
            }
        }

        public static EditFieldStyleNode SampleChartXAxis
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                return new EditFieldStyleNode(null, null, fields[0]) { StyleType = FieldStyleType.Chart };
            }
        }

        /// <summary>
        /// Same group rows as Sample, but with the report group style type.
        /// </summary>
        public static EditFieldStyleNode SampleGroup
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                EditFieldStyleNode style = new EditFieldStyleNode(null, null, fields[0])
                    { StyleType = FieldStyleType.ReportGroup };
                style.GroupTotals.AddRange(fields.Skip(1).Take(3)
                    .Select(f => new FieldStyleNodeGroupTotal(f.DisplayLabel, null, null)));
                return style;
            }
        }

        public static EditFieldStyleNode SampleMatrixSide
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                return new EditFieldStyleNode(null, null, fields[0]) { StyleType = FieldStyleType.MatrixSide };
            }
        }

        public static EditFieldStyleNode SampleMatrixTop
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                return new EditFieldStyleNode(null, null, fields[0]) { StyleType = FieldStyleType.MatrixTop };
            }
        }

        public static EditFieldStyleNode SampleMatrixValue
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                return new EditFieldStyleNode(null, null, fields[0]) { StyleType = FieldStyleType.MatrixValue };
            }
        }

        public static EditFieldStyleNode SampleLookup
        {
            get
            {
                NewField.CreateSamples(out NewDataSource ds, out List<NewField> fields);
                return new EditFieldStyleNode(null, null, fields[0]) { StyleType = FieldStyleType.Lookup };
            }
        }
        
        private bool _hasReportGroup;

        public bool HasReportGroup
        {
            get { return _hasReportGroup; }
            set { Set(() => HasReportGroup, ref _hasReportGroup, value); }
        }

        /// <summary>
        /// Group subtotal options appear when an aggregation applies and at least one group row
        /// exists.
        /// </summary>
        public bool ShowGroupSubtotalOptions =>
            TotalAggregation != Aggregation.NotApplicable &&
            GroupTotals.Any();

        /// <summary>
        /// With three group rows checked as true, true, false, the grand total options stay hidden;
        /// checking the third row makes them appear.
        /// </summary>
        public bool ShowGrandTotalOptions =>
            HasReportGroup &&
            TotalAggregation != Aggregation.NotApplicable &&
            (!GroupTotals.Any() || GroupTotals.All(g => g.IsChecked));

        /// <summary>
        /// Plain property with no change notification; the samples set it once at creation.
        /// </summary>
        public FieldStyleType StyleType { get; set; }

        /// <summary>
        /// The setter stores the value, notifies this property, lets the callback update grouping
        /// for this node, and only then notifies TotalAggregation, so bindings reread it after the
        /// callback. Callback must be non-null here.
        /// </summary>
        public bool IsMatrixTotalRow
        {
            get { return Info.StyleProperties.IsMatrixTotalRow; }
            set
            {
                Info.StyleProperties.IsMatrixTotalRow = value;
                RaisePropertyChanged(() => IsMatrixTotalRow);
                Callback.UpdateGroupingState(this);
                RaisePropertyChanged(() => TotalAggregation);
            }
        }

        /// <summary>
        /// Unlike IsMatrixTotalRow, changing this value involves neither the callback nor
        /// TotalAggregation.
        /// </summary>
        public bool IsMatrixTotalColumn
        {
            get { return Info.StyleProperties.IsMatrixTotalColumn; }
            set
            {
                Info.StyleProperties.IsMatrixTotalColumn = value;
                RaisePropertyChanged(() => IsMatrixTotalColumn);
            }
        }

        /// <summary>
        /// Reads through Atlas, so it needs a non-null controller.
        /// </summary>
        public ApplicationState State => Atlas.State;

        /// <summary>
        /// Enabled only once PickLookupAction is assigned; the action receives the styled field,
        /// and failures are shown through Atlas.
        /// </summary>
        public RelayCommand PickLookupReturnLocationCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            PickLookupAction(Info);
                        }
                        catch (System.Exception x)
                        {
                            Atlas.ShowErrorMessage($"Failed to pick lookup return location", x);
                        }
                    },
                    () =>
                    {
                        return PickLookupAction != null;
                    });
            }
        }

        public System.Action<IOutputField> PickLookupAction { get; set; }

        /// <summary>
        /// Keeps the checked rows as one run starting from the first row. With rows A, B, C, D,
        /// checking C ticks A and B, and unchecking B unticks B, C and D. SetIsChecked is used so
        /// these changes do not call back into this method.
        /// </summary>
        public void OnTotalGroupCheckChanged(FieldStyleNodeGroupTotal groupTotal)
        {
            if (groupTotal.IsChecked) // Tick up to the left.
                foreach (FieldStyleNodeGroupTotal node in
                    GroupTotals.TakeWhile(node => node != groupTotal))
                    node.SetIsChecked(true);
            else // Untick to the right.
                foreach (FieldStyleNodeGroupTotal node
                    in GroupTotals.SkipWhile(node => node != groupTotal))
                    node.SetIsChecked(false);
            RaisePropertyChanged(string.Empty); // Notify show total boxes.
        }
    }
    public class FieldStyleNodeGroupTotal : ViewModelBase
    {
        public EditFieldStyleNode Callback { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Both accessors go straight to GroupTotal.IsShowTotal, so GroupTotal must be set before
        /// the value is read or written.
        /// </summary>
        public bool IsChecked
        {
            get { return GroupTotal.IsShowTotal; }
            set
            {
                if (SetIsChecked(value))
                    Callback.OnTotalGroupCheckChanged(this);
            }
        }

        /// <summary>
        /// Stores and notifies without calling the owner, which is how the owner changes
        /// neighbouring rows without recursion. It always returns true, so the IsChecked setter
        /// always calls back, even when the value did not change.
        /// </summary>
        public bool SetIsChecked(bool value)
        {
            GroupTotal.IsShowTotal = value;
            RaisePropertyChanged(() => IsChecked);
            return true;
        }

        public FieldStyleNodeGroupTotal(string label, EditFieldStyleNode callback, NewReportGroupTotal groupTotal)
        {
            Label = label;
            Callback = callback;
            GroupTotal = groupTotal;
        }

        public NewReportGroupTotal GroupTotal { get; set; }
    }
}
