/*
 * An editable view model over one FieldOutputField's FormatString. The constructor parses the
 * string into thousands-separator, decimal-place or date-format settings. Edits change a working
 * FieldFormat, and IEditableObject keeps a backup snapshot for cancel. IsModified compares the
 * working copy with that snapshot. Changes reach the field only when EndEdit calls
 * ApplyChangesToField.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    using CyriRen.Atlas40.AtlasCommon.Type;

    public class FieldFormatModel : INotifyPropertyChanged, IEditableObject
    {
        private readonly FieldOutputField _field;

        private readonly FieldFormat _format;
        private readonly FieldFormat _backup = new FieldFormat();

        public FieldFormatModel(FieldOutputField field)
        {
            _format = new FieldFormat();
            // Load from field.
            _field = field;
            var formatString = _field.FormatString;
            if (!string.IsNullOrEmpty(formatString))
            {
                // Date, DateTime and Time fields take the whole string verbatim as the date
                // format. Any other type, numeric or not, is parsed as a numeric pattern.
                if (IsDateField)
                {
                    DateFormat = formatString;
                }
                else
                {
                    // "{0:N4}" is produced by us, so use our default.
                    var reg = Regex.Match(formatString, @"\{\d:(?<Thousands>[NF])(?<Decimal>\d+)}");
                    if (reg.Success)
                    {
                        if (reg.Groups["Thousands"].Success)
                        {
                            IsShowThousands = reg.Groups["Thousands"].Value.Equals("N");                        
                        }
                        int dec;
                        if (reg.Groups["Decimal"].Success && int.TryParse(reg.Groups["Decimal"].Value, out dec))
                        {
                            DecimalPlaces = dec;
                        }
                    }
                }
            }
        }

        #region Data mapping
        /// <summary>
        /// Flush the changes to _field model.
        /// </summary>
        public void ApplyChangesToField()
        {
            if (IsNumericField)
            {
                // The doubled braces produce literal braces, so N and 4 become "{0:N4}", the same
                // shape the constructor's regex reads back. Fields that are neither numeric nor
                // date are left unchanged.
                _field.FormatString = String.Format("{{0:{0}{1}}}", IsShowThousands ? "N" : "F", DecimalPlaces);
            }
            else if (IsDateField)
            {
                _field.FormatString = DateFormat;
            }
        }
        #endregion

        #region Format properties

        /// <summary>
        /// False right after BeginEdit or EndEdit. Becomes true once any format property differs
        /// from the snapshot.
        /// </summary>
        public bool IsModified { get { return !_backup.Equals(_format); } }

        public bool IsShowThousands
        {
            get { return _format.IsShowThousands; }
            set
            {
                _format.IsShowThousands = value;
                NotifyPropertyChanged("IsShowThousands");
                NotifyModifiedChanged();
            }
        }

        public int DecimalPlaces
        {
            get { return _format.DecimalPlaces; }
            set
            {
                _format.DecimalPlaces = value;
                NotifyPropertyChanged("DecimalPlaces");
                NotifyModifiedChanged();
            }
        }

        public string DateFormat
        {
            get { return _format.DateFormat; }
            set
            {
                _format.DateFormat = value;
                NotifyPropertyChanged("DateFormat");
                NotifyModifiedChanged();
            }
        }

        #endregion

        private void NotifyModifiedChanged()
        {
            NotifyPropertyChanged("IsModified");
        }

        #region Property 
        public string Name { get { return _field.Name ?? string.Empty; } }
        public string Label { get { return _field.Label ?? string.Empty; } }
        public string FieldType { get { return _field.Type ?? string.Empty;} }
        /// <summary>
        /// string.Equals here is ordinal and case-sensitive, so "integer" is neither numeric nor
        /// date.
        /// </summary>
        public bool IsNumericField { get  { return FieldType.Equals("Integer") || FieldType.Equals("Real"); } }
        public bool IsDateField { get { return FieldType.Equals("Date") || FieldType.Equals("DateTime") || FieldType.Equals("Time"); } }
        public string Description
        {
            get
            {
                string description;
                // TryGetValue leaves description null when there is no "HelpText" attribute, so
                // this can return null, unlike Name and Label.
                _field.Attributes.TryGetValue("HelpText", out description);
                return description;
            }
        }
        public FieldOutputField Field { get { return _field; } }
        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region IEditableObject members

        public void BeginEdit()
        {
            // Takes a snapshot of the current format, so IsModified turns false and CancelEdit can
            // return to this point.
            _backup.From(_format);
            NotifyModifiedChanged();
        }

        public void EndEdit()
        {
            // Commits by making the current format the new baseline, then writes it into the
            // field's FormatString.
            _backup.From(_format);
            NotifyModifiedChanged();
            ApplyChangesToField();
        }

        public void CancelEdit()
        {
            // Restores the working format from the snapshot. Only IsModified is announced here.
            _format.From(_backup);
            NotifyModifiedChanged();
        }
        #endregion

        /// <summary>
        /// Holds the three format settings as plain values, used both as the working copy and as
        /// the edit snapshot.
        /// </summary>
        internal class FieldFormat
        {
            public bool IsShowThousands { get; set; }
            public int DecimalPlaces { get; set; }
            public string DateFormat { get; set; }

            public void From(FieldFormat format)
            {
                IsShowThousands = format.IsShowThousands;
                DecimalPlaces = format.DecimalPlaces;
                DateFormat = format.DateFormat;
            }

            public override bool Equals(object obj)
            {
                var that = obj as FieldFormat;
                // Value equality over all three settings. DateFormat uses string ==, so two null
                // formats count as equal.
                return that != null && that.IsShowThousands == IsShowThousands && that.DecimalPlaces == DecimalPlaces && that.DateFormat == DateFormat;
            }
        }
    }
}
