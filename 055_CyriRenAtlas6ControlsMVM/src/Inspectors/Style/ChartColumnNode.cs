/*
 * View-model node for one output field in the chart style inspector; editing is handed to the
 * owning ChartStyleInspectorViewModel, reordering to MoveUp and MoveDown actions supplied from
 * outside.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class ChartColumnNode : ViewModelBase, IEditOutputField, IEditField
    {
        public IOutputField Field { get; set; }
        public ChartStyleInspectorViewModel Callback { get; set; }

        public RelayCommand EditPropertiesCommand
        {
            get
            {
                // The node passes itself, so the callback knows which field to edit.
                return new RelayCommand(() => Callback.OnEdit(this));
            }
        }

        private bool _isEditing;
        /// <summary>
        /// Raises PropertyChanged on change; InspectorEditFieldsNavigation finds the current field
        /// by this flag.
        /// </summary>
        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        public ChartColumnNode(IOutputField field, ChartStyleInspectorViewModel callback)
        {
            this.Field = field;
            this.Callback = callback;
        }

        public RelayCommand MoveUpCommand {
            get {
                // While MoveUp is unset the command cannot execute; otherwise both the enable
                // check and the run pass this node to the action.
                return new RelayCommand(() => MoveUp.Execute(this), () => MoveUp != null && MoveUp.CanExecute(this));
            }
        }

        public RelayCommand MoveDownCommand
        {
            get
            {
                return new RelayCommand(() => MoveDown.Execute(this), () => MoveDown != null && MoveDown.CanExecute(this));
            }
        }

        public CommandAction<ChartColumnNode> MoveUp { get; set; }
        public CommandAction<ChartColumnNode> MoveDown { get; set; }
    }
}
