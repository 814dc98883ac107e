/*
 * View model for samples whose IDataErrorInfo indexer always reports an error for ErrorText, so a
 * bound control shows its invalid style.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.CommonClient.Common.Sample
{
    public class SampleData : ViewModelBase, IDataErrorInfo
    {
        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                if (String.Equals(columnName, "ErrorText"))
                {
                    return "Something has gone wrong!";
                }
                return null;
            }
        }

        public string Error
        {
            get; private set;
        }

        #endregion

        private string _ErrorText = "Invalid, errorneous text";
        public string ErrorText
        {
            get { return _ErrorText; }
            set
            {
                // MvvmLight's Set stores the value and raises PropertyChanged only when the new
                // value differs from the old one.
                Set(() => ErrorText, ref _ErrorText, value);
            }
        }

        /// <summary>
        /// Each read returns a fresh object, so separate bindings never share state.
        /// </summary>
        public static SampleData Instance { get { return new SampleData(); } }
    }
}
