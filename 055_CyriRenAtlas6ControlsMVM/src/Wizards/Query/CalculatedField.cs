/*
 * Holds a calculated output field for the query wizard as a bindable view model. It carries a name
 * with an optional custom label, a calculation type and formula, the output fields the formula
 * uses, style settings and context queries. Setters go through the MvvmLight Set helper, which
 * raises change notification only when the value really changes. IsNumeric is derived from Type
 * and Formula.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class CalculatedField : ViewModelBase, IOutputField
    {
        #region Constructor

        public CalculatedField()
        {
            // Fields and StyleProperties start non-null so bindings and callers can use them at
            // once; ContextQueries is left null until assigned.
            Fields = new List<IOutputField>();
            StyleProperties = new StyleFieldProperties();
        }

        private const string RankLabel = "Row";
        private const string RunningBalanceLabel = "Balance";
        private const string ManagedLabel = "Calculation";
        private const string CalculationLabel = "Calculation";
        private const string PercentageLabel = "Percentage";

        #endregion

        #region "Auto-Impelemnted Properties"

        public string Name { get; set; }

        public string DisplayLabel
        {
            get
            {
                // Falls back to Name whenever CustomDisplayLabel is null or empty, so Name "Total"
                // with CustomDisplayLabel "" gives "Total". Name is a plain auto-property, so only
                // a change to CustomDisplayLabel raises a notification for this property.
                if (!string.IsNullOrEmpty(CustomDisplayLabel)) return CustomDisplayLabel;
                return Name;
            }
        }

        private string _customLabel;
        public string CustomLabel
        {
            get { return _customLabel; }
            set { Set(() => CustomLabel, ref _customLabel, value); }
        }

        private string _CustomDisplayLabel;
        public string CustomDisplayLabel
        {
            get { return _CustomDisplayLabel; }
            set
            {
                if (Set(() => CustomDisplayLabel, ref _CustomDisplayLabel, value))
                    RaisePropertyChanged(() => DisplayLabel);
            }
        }
        private CalculationType _type;
        public CalculationType Type
        {
            get { return _type; }
            set { Set(() => Type, ref _type, value); }
        }

        private string _formula;
        public string Formula
        {
            get { return _formula ?? ""; }
            set { Set(() => Formula, ref _formula, value); }
        }

        /// <summary>
        /// Contains a list of all output fields contained in the Formula.
        /// </summary>
        public List<IOutputField> Fields { get; set; }

        public StyleFieldProperties StyleProperties { get; set; }

        public bool IsNumeric
        {
            get
            {
                switch (Type)
                {

                    case CalculationType.Calculation:
                        // A Calculation counts as numeric unless its formula starts with an
                        // apostrophe, so "A+B" or an empty formula gives true and "'Region" gives
                        // false. Formula never returns null, so this check only matters for empty
                        // text.
                        if (string.IsNullOrEmpty(Formula)) return true;
                        return !Formula.StartsWith("'");
                    case CalculationType.RunningBalance:
                    case CalculationType.Percentage:
                    case CalculationType.Ranking:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public List<Dataview> ContextQueries { get; set; }
        #endregion

    }
}
