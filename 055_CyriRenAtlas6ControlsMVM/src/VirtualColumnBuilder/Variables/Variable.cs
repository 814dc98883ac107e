/*
 * Base for the values behind [[n]] markers in an editor's text: each variable knows its editor,
 * owns a CustomFormat, and saves itself as subclass data plus formatting.
 */
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables
{
    public abstract class Variable : ViewModelBase
    {
        public abstract Visibility ErrorVisibility { get; }
        public abstract string Error { get; }

        protected abstract VariableData InnerGetData();

        protected Variable(FormulaTextEditor editor, IVirtualColumnBuilderActions service)
        {
            Editor = editor;
            Service = service;
            // Service must be assigned before this call, since the new CustomFormat takes it.
            Formatting = CreateCustomFormat();
        }

        public CustomFormat Formatting { get; }

        private CustomFormat CreateCustomFormat()
        {
            return new CustomFormat(this, Service)
            {
                Variable = this
            };
        }

        public FormulaTextEditor Editor { get; set; }

        protected IVirtualColumnBuilderActions Service { get; }

        /// <summary>
        /// The subclass data comes first, then a copy of the formatting is attached to it.
        /// </summary>
        public VariableData GetData()
        {
            VariableData data = InnerGetData();

            data.Formatting = Formatting.GetData();

            return data;
        }

        /// <summary>
        /// The marker index is the variable's position in the list: adding to a list of two returns
        /// [[2]].
        /// </summary>
        public static string AddVariable(IList<Variable> variables, Variable variable)
        {
            int index = variables.Count;
            variables.Add(variable);
            return $"[[{index}]]";
        }
    }
}
