/*
 * Wraps one output field for the field list in the UI, keeping the builder and the service so the
 * field can be inserted into the current formula selection.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public class OutputFieldNodeView : ViewModelBase
    {
        public OutputFieldNodeView(VirtualColumnBuilderController builder, OutputFieldNode field, IVirtualColumnBuilderActions service)
        {
            this.Builder = builder;
            this.Field = field;
            this.Service = service;
        }

        public VirtualColumnBuilderController Builder
        {
            get;
        }
        public OutputFieldNode Field
        {
            get;
        }

        public RelayCommand AddCommand
        {
            get
            {
                // Creates a new command on each read; it passes this view, not the bare field, to
                // the service.
                return new RelayCommand(() =>
                {
                    Service.InsertFieldInSelection(this);
                });
            }
        }

        private IVirtualColumnBuilderActions Service
        {
            get;
        }
    }
}
