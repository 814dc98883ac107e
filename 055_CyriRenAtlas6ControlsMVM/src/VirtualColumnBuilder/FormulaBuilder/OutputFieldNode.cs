/*
 * Describes one output field that a formula can refer to: its internal name, display label,
 * whether it is numeric, and the application state it belongs to. Outside the designer, a field
 * cannot be created without state. Static helpers create a fixed set of sample fields for
 * design-time and sample builders.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public class OutputFieldNode : ViewModelBase
    {
        public string Name
        {
            get;
        }
        public string Label
        {
            get;
        }

        public bool IsNumeric
        {
            get;
        }

        public ApplicationState State
        {
            get;
            set;
        }

        public OutputFieldNode(string name, string label, bool isNumeric, ApplicationState state)
        {
            // State may be null only in design mode, so designer previews can create nodes without
            // a running application.
            if (!IsInDesignModeStatic && state == null)
            {
                // Throws explicitly, as soon as the node is created, instead of failing later on
                // first use of State.
                throw new NullReferenceException("Application state cannot be null!");
            }

            Name = name;
            Label = label;
            IsNumeric = isNumeric;
            State = state;
        }

        public static IList<OutputFieldNode> GetSamples(ApplicationState state)
        {
            // All eight sample fields are marked non-numeric, so an editor that filters for
            // numeric fields gets none of them. The array has a fixed size, so Add or Remove on
            // the returned list throw NotSupportedException.
            return new OutputFieldNode[]
            {
                CreateSample("AccountNum", "Customer account", false, state),
                CreateSample("CustGroup", "Customer group", false, state),
                CreateSample("CurrencyCode", "Currency", false, state),
                CreateSample("TransDate", "Transaction date", false, state),
                CreateSample("TransType", "Transaction type", false, state),
                CreateSample("Name", "Name", false, state),
                CreateSample("Address", "Address", false, state),
                CreateSample("City", "City", false, state)
            };
        }

        public static OutputFieldNode CreateSample(string name, string label, bool numeric, ApplicationState state)
        {
            return new OutputFieldNode(name, label, numeric, state);
        }

    }
}
