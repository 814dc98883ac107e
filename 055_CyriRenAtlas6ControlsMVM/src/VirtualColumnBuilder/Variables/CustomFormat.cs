/*
 * Holds one variable's custom format string for binding; writes go through the builder actions
 * service instead of being stored directly.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables
{
    public class CustomFormat : ViewModelBase
    {
        private CustomFormatData Data { get; } = new CustomFormatData();

        public CustomFormat(Variable variable, IVirtualColumnBuilderActions service)
        {
            Variable = variable;
            Service = service;
        }

        public string Format
        {
            get { return Data.Format; }
            // The setter only asks the service; the stored value changes through SetFormat or
            // Load.
            set { Service.SetVariableFormat(this, value); }
        }

        private IVirtualColumnBuilderActions Service { get; }

        public void SetFormat(string format)
        {
            // A change notice is raised only when the format differs.
            if (!Equals(Data.Format, format))
            {
                Data.Format = format;
                RaisePropertyChanged(() => Format);
            }
        }

        public bool HasFormatting
        {
            get { return !string.IsNullOrWhiteSpace(Format); }
        }

        public Variable Variable { get; set; }

        public CustomFormatData GetData()
        {
            return Data.Clone();
        }

        /// <summary>
        /// Sets the value without a change notice; null data clears it to null.
        /// </summary>
        public void Load(CustomFormatData data)
        {
            Data.Format = data?.Format;
        }
    }
}
