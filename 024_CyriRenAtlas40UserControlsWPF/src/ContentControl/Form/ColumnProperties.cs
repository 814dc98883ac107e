/*
 * Holds the editable settings of one form column as a bindable object. The Column-taking
 * constructor reads each setting out of a Column, the properties raise PropertyChanged so a WPF
 * form can edit them, and UpdateColumn writes them back into a Column. FieldType is the shared
 * state that several members depend on: IsCalculation, IsDefaultValueSupported and IsMultiColumns
 * are derived from it, and the CalculationQuery and IsMultiColumns setters change it. Because of
 * that, the order in which properties are assigned decides the final FieldType and whether the
 * start date key and period survive. LoadProperties copies another instance's settings into this
 * one while keeping this instance's own Period object.
 */
using System;
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class ColumnProperties : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Connection name passed to SetNumberSequenceCondition in UpdateColumn; it has no public
        /// property, so LoadProperties reads the other instance's private field directly.
        /// </summary>
        private string _connectionName;
        private Query _calculationQuery;
        private string _startDateFieldKey;
        /// <summary>
        /// Copies each setting from loadFrom, writing Period's Count and PeriodType into this
        /// instance's existing Period instead of sharing loadFrom's object. CalculationQuery is
        /// assigned last, and its setter can still change the FieldType and DefaultValue that were
        /// copied just before it.
        /// </summary>
        public void LoadProperties(ColumnProperties loadFrom)
        {
            _connectionName = loadFrom._connectionName;
            FieldType = loadFrom.FieldType;
            IsUnique = loadFrom.IsUnique;
            IsHidden = loadFrom.IsHidden;
            DefaultValue = loadFrom.DefaultValue;
            NewSequenceNumber = loadFrom.NewSequenceNumber;
            IsNumberSequence = loadFrom.IsNumberSequence;
            Instructions = loadFrom.Instructions;
            RangeMin = loadFrom.RangeMin;
            RangeMax = loadFrom.RangeMax;
            IsMandatory = loadFrom.IsMandatory;
            IsSkipZero = loadFrom.IsSkipZero;
            IsDisabled = loadFrom.IsDisabled;
            MethodCall = loadFrom.MethodCall;
            StartDateFieldKey = loadFrom.StartDateFieldKey;
            this.Period.Count = loadFrom.Period.Count;
            this.Period.PeriodType = loadFrom.Period.PeriodType;
            IsMultiColumns = loadFrom. IsMultiColumns;
            CalculationQuery = loadFrom.CalculationQuery;
        }

        /// <summary>
        /// Only creates an empty Period, so later writes to Period.Count and Period.PeriodType have
        /// an object to land on; every other setting keeps its type default.
        /// </summary>
        public ColumnProperties(string connectionName)
        {
            this.Period = new Period();
            _connectionName = connectionName;
        }
        /// <summary>
        /// Assigning the query also keeps related fields in step: null turns a Calculated field
        /// back into DefaultValue, while a query copies the Calculation of its first
        /// CalculatedField column into DefaultValue.
        /// </summary>
        public Query CalculationQuery
        {
            get { return _calculationQuery; }
            set
            {
                _calculationQuery = value;
                if (_calculationQuery == null)
                {
                    if (this.FieldType == FieldType.Calculated)
                    {
                        FieldType = FieldType.DefaultValue;
                        return;
                    }
                }
                else
                {
                    var calculatedColumn = _calculationQuery.Columns.Find (c=>c.ColumnType == ColumnType.CalculatedField);
                    // A query without a CalculatedField column is still stored; the only effect is
                    // the log entry, and DefaultValue keeps its previous value.
                    if (calculatedColumn == null){

                        AtlasEventLog.Write("Calculation column query does not contain calculated column");
                        return;
                    }
                    
                    DefaultValue = calculatedColumn.Calculation;
                }
            }
        }

        /// <summary>
        /// Reads the settings from an existing column. The order matters because later steps
        /// overwrite FieldType: the default-value source may set ParentFieldList or ChildFieldList,
        /// DateTimeAutoInit then sets Incremental, IsMultiColumns may set NumberOfColumns, and a
        /// calculation column finally becomes Calculated.
        /// </summary>
        public ColumnProperties(Column column, string connectionName)
            : this(connectionName)
        {
            IsUnique = column.GetIsUnique();
            IsHidden = !column.GetIsVisible();
            UploadDesignerUtility.UploadDefaultValueSource source;
            DefaultValue = column.GetDefaultValue(out source);

            // Only the Parent and Child sources pick a FieldType; any other source leaves
            // FieldType at its default.
            switch (source)
            {
                case UploadDesignerUtility.UploadDefaultValueSource.Parent:
                    FieldType = FieldType.ParentFieldList;
                    break;
                case UploadDesignerUtility.UploadDefaultValueSource.Child:
                    FieldType = FieldType.ChildFieldList;
                    break;
            }

            IsNumberSequence = column.GetIsNumberSequence();

            // Without a number sequence the condition is fixed to Always, which is also what
            // UpdateColumn writes back in that case.
            if (!IsNumberSequence)
                NewSequenceNumber = NumberSequenceCondition.Always;
            else
                NewSequenceNumber = column.GetNewSequenceNumber();

            string value;
            // The attribute holds a bool string, such as the "True" that UpdateColumn writes;
            // bool.Parse throws on any other text.
            if (column.Attributes.TryGetValue(ColumnAttributes.DateTimeAutoInit, out value) && bool.Parse(value))
                FieldType = FieldType.Incremental;

            Instructions = column.GetInstructions();

            RangeMin = column.GetRangeMin();
            RangeMax = column.GetRangeMax();

            IsMandatory = column.GetIsMandatory();
            IsSkipZero = column.GetIsSkipZero();
            IsDisabled =column.GetIsDisable();
            // Assigned before StartDateFieldKey and Period because its false branch clears both;
            // in the reverse order the values just read from the column would be wiped.
            IsMultiColumns = column.GetIsMultiColumn();
            StartDateFieldKey = column.GetStartDateFieldKey();
            this.Period.PeriodType = column.GetPeriod();
            this.Period.Count = column.GetPeriodCount();
            MethodCall = column.GetMethodCall();
            // Checked last so that Calculated overrides every earlier FieldType; the
            // CalculationQuery setter then also copies the query's calculation into DefaultValue.
            if (column.GetIsCalculation())
            {
                FieldType = FieldType.Calculated;
                CalculationQuery = column.GetCalculationQuery();
            }

        }
        /// <summary>
        /// Writes the settings back into column, mirroring the constructor so that reading a
        /// column, editing it and writing it back keeps the same values. FieldType has no single
        /// store and is spread over the default-value source, the DateTimeAutoInit attribute and
        /// the calculation query.
        /// </summary>
        public void UpdateColumn(Column column)
        {
            column.SetIsUnique(IsUnique);
            column.SetIsVisible(!IsHidden);

            // Every FieldType except the two list types is saved as a Normal source.
            var source = UploadDesignerUtility.UploadDefaultValueSource.Normal;
            switch (FieldType)
            {
                case FieldType.ParentFieldList:
                    source = UploadDesignerUtility.UploadDefaultValueSource.Parent;
                    break;
                case FieldType.ChildFieldList:
                    source = UploadDesignerUtility.UploadDefaultValueSource.Child;
                    break;
            }
            column.SetDefaultValue(source, DefaultValue);

            // The attribute is removed rather than set to false, so a column that is not
            // Incremental carries no DateTimeAutoInit entry at all.
            if (FieldType.Equals(FieldType.Incremental))
                column.Attributes[ColumnAttributes.DateTimeAutoInit] = true.ToString();
            else
                column.Attributes.Remove(ColumnAttributes.DateTimeAutoInit);

            // The stored condition is forced to Always when there is no sequence, whatever
            // NewSequenceNumber holds.
            if (IsNumberSequence)
                column.SetNumberSequenceCondition(IsNumberSequence, NewSequenceNumber, _connectionName);
            else
                column.SetNumberSequenceCondition(IsNumberSequence, NumberSequenceCondition.Always, _connectionName);

            column.SetInstructions(Instructions);

            column.SetRangeMin(RangeMin);
            column.SetRangeMax(RangeMax);

            column.SetIsMandatory(IsMandatory);
            column.SetIsSkipZero(IsSkipZero);
            column.SetIsDisable(IsDisabled);
            column.SetMultiColumn(IsMultiColumns);
            column.SetStartDateFieldKey(StartDateFieldKey);
            column.SetPeriod(this.Period.Count, this.Period.PeriodType);
            column.SetMethodCall(MethodCall);

            // Any FieldType other than Calculated removes a calculation query stored earlier on
            // the column.
            if (FieldType == FieldType.Calculated)
            {
                UploadDesignerUtility.SetCalculationQuery(column, CalculationQuery);
            }
            else
            {
                UploadDesignerUtility.UnsetCalculationQuery(column);
            }
        }

        public string StartDateFieldKey
        {
            get { return _startDateFieldKey; }
            set
            {
                _startDateFieldKey = value;
                NotifyPropertyChanged("StartDateFieldKey");
            }
        }

        private FieldType _fieldType;
        /// <summary>
        /// Raises PropertyChanged with an empty name, which WPF bindings treat as every property
        /// changing, so the derived IsCalculation, IsDefaultValueSupported and IsMultiColumns
        /// refresh together with FieldType.
        /// </summary>
        public FieldType FieldType
        {
            get { return _fieldType; }
            set
            {
                _fieldType = value;
                NotifyPropertyChanged("");
            }
        }

        private bool _isUnique;
        public bool IsUnique
        {
            get { return _isUnique; }
            set
            {
                _isUnique = value;
                NotifyPropertyChanged("IsUnique");
            }
        }

        private bool _isHidden;
        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                NotifyPropertyChanged("IsHidden");
            }
        }

        private string _defaultValue;
        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                NotifyPropertyChanged("DefaultValue");
            }
        }

        private bool _isNumberSequence;
        public bool IsNumberSequence
        {
            get { return _isNumberSequence; }
            set
            {
                _isNumberSequence = value;
                NotifyPropertyChanged("IsNumberSequence");
            }
        }

        private NumberSequenceCondition _newSequenceNumber;
        public NumberSequenceCondition NewSequenceNumber
        {
            get { return _newSequenceNumber; }
            set
            {
                _newSequenceNumber = value;
                NotifyPropertyChanged("NewSequenceNumber");
            }
        }

        private string _instructions;
        public string Instructions
        {
            get { return _instructions; }
            set
            {
                _instructions = value;
                NotifyPropertyChanged("Instructions");
            }
        }

        private string _rangeMin;
        public string RangeMin
        {
            get { return _rangeMin; }
            set
            {
                _rangeMin = value;
                NotifyPropertyChanged("RangeMin");
            }
        }

        private string _rangeMax;
        public string RangeMax
        {
            get { return _rangeMax; }
            set
            {
                _rangeMax = value;
                NotifyPropertyChanged("RangeMax");
            }
        }

        private bool _isMandatory;
        public bool IsMandatory
        {
            get { return _isMandatory; }
            set
            {
                _isMandatory = value;
                NotifyPropertyChanged("IsMandatory");
            }
        }

        private bool _isSkipZero;
        public bool IsSkipZero
        {
            get { return _isSkipZero; }
            set
            {
                _isSkipZero = value;
                NotifyPropertyChanged("IsSkipZero");
            }
        }

        private bool _isDisabled;
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                NotifyPropertyChanged("IsDisabled");
            }
        }

        /// <summary>
        /// Computed from FieldType and raising no event of its own; bindings pick up changes
        /// through the FieldType setter's empty-name notification.
        /// </summary>
        public bool IsCalculation
        {
            get { return this.FieldType == FieldType.Calculated; }
        }

        public bool IsDefaultValueSupported
        {
            get { return !(this.FieldType == FieldType.Calculated); }
        }
        /// <summary>
        /// Has no backing field: true means FieldType is NumberOfColumns. Setting false leaves
        /// other field types alone but always clears StartDateFieldKey and the period (Count 0,
        /// PeriodType None), even when the field was not NumberOfColumns.
        /// </summary>
        public bool IsMultiColumns
        {
            get {
                return this.FieldType==FieldType.NumberOfColumns;

            }
            set
            {
                if (value == true)
                {
                    this.FieldType = FieldType.NumberOfColumns;
                }
                else
                {
                    if (this.FieldType == FieldType.NumberOfColumns)
                        this.FieldType = FieldType.DefaultValue;

                      StartDateFieldKey = null;
                    this.Period.Count = 0;
                    this.Period.PeriodType = MultiColumnPeriod.None;
                }
            }
        }

       
        /// <summary>
        /// Replacing the Period raises PropertyChanged, but changing Count or PeriodType on the
        /// existing object raises nothing here.
        /// </summary>
        private Period _period;
        public Period Period
        {
            get { return _period; }
            set
            {
                _period = value;
                NotifyPropertyChanged("Period");
            }
        }

        private string _methodCall;
        public string MethodCall
        {
            get
            {
                return _methodCall;
            }
            set
            {
                _methodCall = value;
                NotifyPropertyChanged("MethodCall");
            }
        }

        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; nothing happens while no handler is
        /// attached.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
