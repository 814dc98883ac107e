/*
 * Adapts an UploadDesignModelBase for the properties dialog. Each property reads or writes
 * straight through to the wrapped model, so a set changes the model at once, with no copy kept
 * here. Journal-only members test whether the model is a JournalUploadDesignModel: getters return
 * null and setters do nothing otherwise. Period is a separate notifying pair of a count and a
 * period type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Keeps no state except the reference to the wrapped model.
    /// </summary>
    public class UploadTitleDesignerPropertiesModel
    {
        public UploadTitleDesignerPropertiesModel(UploadDesignModelBase uploadModel)
        {
            _uploadModel = uploadModel;
        }

        private UploadDesignModelBase UploadModel
        {
            get { return _uploadModel; }
        }

        public string UploadTitle
        {
            // The title goes through GetTemplateTitle and SetTemplateTitle methods rather than a
            // property on the model.
            get { return UploadModel.GetTemplateTitle(); }
            set { UploadModel.SetTemplateTitle(value); }
        }

        public string UploadType
        {
            get { return UploadModel.UploadType.ToString(); }
        }

        public string Instructions
        {
            get { return UploadModel.Instructions; }
            set { UploadModel.Instructions = value; }
        }

        public string TableName
        {
            // Reads the label of the model's DataSource; a null DataSource makes this throw
            // NullReferenceException.
            get { return UploadModel.DataSource.Label;}
        }

        public bool IsBypassValidation
        {
            get { return UploadModel.IsBypassValidation; }
            set { UploadModel.IsBypassValidation = value; }
        }

        public bool IsJournal
        {
            // A type test made on every access, so it always reflects the wrapped model's runtime
            // type.
            get { return UploadModel is JournalUploadDesignModel; }
        }

        /// <summary>
        /// Returns null for non-journal models, and a write to one of them is silently ignored.
        /// </summary>
        public string ReturnField
        {
            get
            {
                if (!IsJournal)
                    return null;

                return ((JournalUploadDesignModel)UploadModel).ReturnField;
            }
            set
            {
                if (IsJournal)
                    ((JournalUploadDesignModel)UploadModel).ReturnField = value;
            }
        }

        public string ReturnFieldLocation
        {
            get
            {
                if (!IsJournal)
                    return null;

                return ((JournalUploadDesignModel)UploadModel).ReturnFieldLocation;
            }
            set
            {
                if (IsJournal)
                    ((JournalUploadDesignModel)UploadModel).ReturnFieldLocation = value;
            }
        }

        /// <summary>
        /// Casts without checking IsJournal, so a non-journal model throws InvalidCastException.
        /// The dialog calls this only after checking IsJournal.
        /// </summary>
        public List<UploadColumnNode> GetHeaderColumns()
        {
            return ((JournalUploadDesignModel)UploadModel).GetHeaderColumns();
        }

        public string SuccessMethodCall
        {
            get { return UploadModel.SuccessMethodCall; }
            set { UploadModel.SuccessMethodCall = value; }
        }

        public string FailureMethodCall
        {
            get { return UploadModel.FailureMethodCall; }
            set { UploadModel.FailureMethodCall = value; }
        }

        private readonly UploadDesignModelBase _uploadModel;
    }

    /// <summary>
    /// Raises a change notification on every set, even when the new value equals the old one.
    /// </summary>
    public class Period : INotifyPropertyChanged
    {
        private int _count;
        public int Count
        {
            get { return _count; }
            set 
            { 
                _count = value;
                NotifyPropertyChanged("Count");
            }
        }

        private MultiColumnPeriod _period;
        public MultiColumnPeriod PeriodType
        {
            get { return _period; }
            set 
            { 
                _period = value; 
                NotifyPropertyChanged("PeriodType");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
