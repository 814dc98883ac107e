    /*
     * Holds the editable state of a formula presentation: the formula text, the fields it
     * references and its number formatting options. Field references inside Formula are numbered
     * by position in UsedFields, not by position in the query's output fields. Load converts
     * output-field indices into these local ones, and GetGlobalFormula converts them back.
     * AddField, RemoveField, LoadFormula, and Load for a non-empty formula, finish with
     * UpdateFormulas, which keeps FormulaInSystemNames and FormulaInLabels in step with Formula.
     * Assigning Formula directly does not refresh them.
     */
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
    using CyriRen.Atlas6.Common.PCL;

    namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
    {
        public class NewFormula : NewPresentationBase
        {
            private FormulaType _formulaType;
            private string _formula;
            private string _formulaInSystemNames;
            private string _formulaInLabels;
            private int _numDecimals;
            private bool _showThousandsSeparator;
            private bool _invertValue;
            private FormulaInsertMethod _InsertMethod;

            public FormulaType FormulaType
            {
                get { return _formulaType; }
                set { Set(() => FormulaType, ref _formulaType, value); }
            }

            /// <summary>
            /// Rewrites each column reference from an index into outputFields to an index into
            /// UsedFields. Fields not yet present are appended, and fields already there reuse
            /// their position; UsedFields is not cleared first. Example: with UsedFields empty, a
            /// formula referencing output columns 5, 2 and 5 gets references 0, 1 and 0, and
            /// UsedFields holds output field 5 then 2. A null or empty formula leaves everything
            /// unchanged.
            /// </summary>
            public void Load(string formula, IList<IOutputField> outputFields)
            {
                if (!string.IsNullOrEmpty(formula))
                {
                    Formula = Regex.Replace(formula, FormulaConstants.COLUMN_REGEX_PATTERN, match =>
                    {
                        // The referenced index must lie within outputFields, or the indexer
                        // throws.
                        var index = int.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                        var outputField = outputFields[index];
                        var newIndex = UsedFields.IndexOf(outputField);
                        if (newIndex < 0)
                        {
                            newIndex = UsedFields.Count;
                            UsedFields.Add(outputField);
                        }
                        return string.Format(FormulaConstants.COLUMN_FORMAT, newIndex);
                    });
                    UpdateFormulas();
                }
            }

            /// <summary>
            /// Builds two readable copies of Formula, one replacing each local reference with the
            /// field's Name and one with its DisplayLabel. Both come from the same snapshot of
            /// Formula. Every reference index must be below UsedFields.Count.
            /// </summary>
            void UpdateFormulas()
            {
                var format = Formula;
                FormulaInSystemNames = Regex.Replace(format, FormulaConstants.COLUMN_REGEX_PATTERN, match =>
                {
                    var index = int.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                    return UsedFields[index].Name;
                });
                FormulaInLabels = Regex.Replace(format, FormulaConstants.COLUMN_REGEX_PATTERN, match =>
                {
                    var index = int.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                    return UsedFields[index].DisplayLabel;
                });
            }

            public string Formula
            {
                // Null is reported as an empty string, so the Length checks and regex calls also
                // work on a formula that was never set.
                get { return _formula ?? ""; }
                set { Set(() => Formula, ref _formula, value); }
            }

            public string FormulaInSystemNames
            {
                get { return _formulaInSystemNames; }
                set { Set(() => FormulaInSystemNames, ref _formulaInSystemNames, value); }
            }

            public string FormulaInLabels
            {
                get { return _formulaInLabels; }
                set { Set(() => FormulaInLabels, ref _formulaInLabels, value); }
            }


            /// <summary>
            /// A reference's number is its position in this list, so reordering or removing entries
            /// without rewriting Formula breaks the mapping.
            /// </summary>
            public List<IOutputField> UsedFields { get; } = new List<IOutputField>();

            /// <summary>
            /// Unlike Load, this takes a formula whose references already index into fields, and
            /// replaces UsedFields wholesale with that list in the given order.
            /// </summary>
            public void LoadFormula(string formula, List<IOutputField> fields)
            {
                Formula = formula;
                UsedFields.Clear();
                UsedFields.AddRange(fields);

                UpdateFormulas();
            }

            public bool ContainsField(NewField field)
            {
                return UsedFields.Contains(field);
            }

            // Add a sub or element into current formula
            public void AddField(NewField field, QueryPresentationType type)
            {
                // Add the new field into UsedFields
                var subIndex = UsedFields.Count;
                // The field is appended even if it is already present, and the new reference uses
                // the previous Count as its index.
                UsedFields.Add(field);

                // Get the text that needs to be added into Formula
                var subFormula = string.Format(FormulaConstants.COLUMN_FORMAT, subIndex);

                switch (type)
                {
                    // Balance formulas are arithmetic, so the new reference is joined to the
                    // existing text with '+'.
                    case QueryPresentationType.Balance:
                        if (Formula.Length == 0)
                        {
                            Formula = string.Format(subFormula);
                        }
                        else
                        {
                            Formula = Formula + "+" + subFormula;
                        }
                        break;
                    // Other types build a quoted text formula in which each reference is prefixed
                    // by '%' and items are separated by one space. A quoted formula gets the item
                    // appended inside its quotes. An unquoted non-empty formula is trimmed and
                    // taken as the inner text, and an empty one yields just the new item. The
                    // result is always re-wrapped in single quotes.
                    default:
                        string newFormula;
                        var text = string.Format("%{0}", subFormula);
                        if (IsTextFormula(Formula))
                        {
                            newFormula = GetInnerTextFormula(Formula);
                            if (string.IsNullOrEmpty(newFormula))
                            {
                                newFormula = text;
                            }
                            else
                            {
                                newFormula = string.Format("{0} {1}", newFormula, text);
                            }
                        }
                        else
                        {
                            newFormula = Formula?.Trim() ?? string.Empty;
                            if (string.IsNullOrEmpty(newFormula))
                            {
                                newFormula = text;
                            }
                            else
                            {
                                newFormula = string.Format("{0} {1}", newFormula, text);
                            }
                        }
                        Formula = string.Format("'{0}'", newFormula);
                        break;
                }

                UpdateFormulas();
            }

            // Remove a subField from current formula
            public void RemoveField(NewField info)
            {
                // Snapshot taken before removal, so each surviving reference can be renumbered by
                // finding its old field in the shortened list.
                var beforeRemove = UsedFields.ToList();
                // Remove the subField from UsedFields
                var indexToRemove = UsedFields.IndexOf(info);
                // info must be in UsedFields; otherwise IndexOf returns -1 and RemoveAt throws.
                // With duplicate entries, only the first occurrence is removed.
                UsedFields.RemoveAt(indexToRemove);

                // Amend the formula and update UsedFields at the same time so that index.SubIndex will map to the right subfield
                var newFormula = Formula;
                var textForulma = false;
                // A quoted formula is edited without its quotes, so the cleanup patterns see the
                // real start and end of the content; the quotes are restored afterwards.
                if (IsTextFormula(newFormula))
                {
                    textForulma = true;
                    newFormula = GetInnerTextFormula(newFormula);
                }
                // Each reference is matched together with an optional preceding operator, '%' or
                // '@', plus the whitespace before it. The removed reference vanishes along with
                // that prefix, while the others keep their prefix and are renumbered. Example: in
                // A+B+C with references 0, 1 and 2, removing B drops '+B' and renumbers C from 2
                // to 1.
                newFormula = Regex.Replace(newFormula, $"(?<prefix>\\s*?[-+*/%@])?{FormulaConstants.COLUMN_REGEX_PATTERN}", m =>
                {
                    var index = int.Parse(m.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                    if (index == indexToRemove)
                    {
                        return string.Empty;
                    }

                    // With duplicate entries, IndexOf returns the first remaining position of that
                    // field.
                    var newIndex = UsedFields.IndexOf(beforeRemove[index]);

                    var prefixGroup = m.Groups["prefix"];
                    var s = prefixGroup.Success ? prefixGroup.Value : "";
                    return s + string.Format(FormulaConstants.COLUMN_FORMAT, newIndex);
                });

                // amend formula
                newFormula = Regex.Replace(newFormula, @"%\(\s*?\)", string.Empty); // clear %( )
                // Removing the first item leaves a dangling operator, as in '+B+C' after removing
                // A. A leading '+', '*' or '/' is stripped at the start or right after '(', but a
                // leading '-' is kept.
                newFormula = Regex.Replace(newFormula, @"^\s*?[+*/]|(?<=\()\s*?[+*/]", string.Empty); // head
                // Also strips any operator, including '-', left at the end or directly before ')'.
                newFormula = Regex.Replace(newFormula, @"[-+*/]\s*?$|[-+*/]\s*?(?=\))", string.Empty); // foot
                newFormula = newFormula.Trim();
                if (textForulma)
                {
                    newFormula = $"'{newFormula}'";
                }

                Formula = newFormula;

                UpdateFormulas();
            }


            /// <summary>
            /// The length check stops a lone quote from counting as a text formula, which
            /// GetInnerTextFormula relies on.
            /// </summary>
            private static bool IsTextFormula(string formula)
            {
                return formula.Length >= 2 && formula.StartsWith("'") && formula.EndsWith("'");
            }

            private static string GetInnerTextFormula(string formula)
            {
                return formula.Substring(1, formula.Length - 2);
            }

            /// <summary>
            /// Reverse of Load: maps each local reference back to the field's position in
            /// outputFields. A used field absent from outputFields is written with index -1.
            /// </summary>
            public string GetGlobalFormula(IList<IOutputField> outputFields)
            {
                var formula = Regex.Replace(Formula, FormulaConstants.COLUMN_REGEX_PATTERN, match =>
                {
                    var index = int.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                    var usedField = UsedFields[index];
                    var newIndex = outputFields.IndexOf(usedField);
                    return string.Format(FormulaConstants.COLUMN_FORMAT, newIndex);
                });

                return formula;
            }

            public int NumDecimals
            {
                get { return _numDecimals; }
                set { Set(() => NumDecimals, ref _numDecimals, value); }
            }

            public bool ShowThousandsSeparator
            {
                get { return _showThousandsSeparator; }
                set { Set(() => ShowThousandsSeparator, ref _showThousandsSeparator, value); }
            }

            public bool InvertValue
            {
                get { return _invertValue; }
                set { Set(() => InvertValue, ref _invertValue, value); }
            }

            public FormulaInsertMethod InsertMethod
            {
                get { return _InsertMethod; }
                set { Set(() => InsertMethod, ref _InsertMethod, value); }
            }
        }
    }
