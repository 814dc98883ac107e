using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    /// <summary>
    /// Refresh job configuration file. Determines what will be done to the excel file before saving it.
    /// </summary>
    [DataContract(Namespace = "")]
    public class RunProfile
    {
        public RunProfile()
        {
            Id = NewId();
        }

        /// <summary>
        ///  Uniquely identifies the profile
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Conver Atlas calls to native formula before saving 
        /// </summary>
        [DataMember]
        public bool IsConvertToNativeFormula { get; set; }

        /// <summary>
        /// Convert Atlas calls to UDF formula before saving
        /// </summary>
        [DataMember]
        public bool IsConvertToUDFFormula { get; set; }

        /// <summary>
        /// Perform a calculate after all queries are done to calc the other dependent cells
        /// (Default = True)
        /// </summary>
        [DataMember]
        public bool IsCalculateWorkbook { get; set; } = true;

        [DataMember]
        public bool IsForceManualCalculation { get; set; }

        [DataMember]
        public bool IsConvertQueriesToWebExtensions { get; set; }

        [DataMember]
        public bool IsRemoveAtlas { get; set; }

        [DataMember] private SaveLocation _location = null;

        [DataMember]
        /// <summary>
        /// This will update all queries to newer version of Atlas
        /// </summary>
        public bool IsRefreshAtlas { get; set; }

        /// <summary>
        /// Disposition for save (i.e where and what filename)
        /// </summary>
        public SaveLocation Location
        {
            get { return _location ?? (_location = new SaveLocation()); }
            set { _location = value; }
        }

        /// <summary>
        /// The copy keeps the same Id, so it still identifies the same profile. Location is copied
        /// deeply.
        /// </summary>
        public RunProfile Copy()
        {
            var copy = new RunProfile
            {
                Id = Id,
                Title = Title,
                IsConvertToNativeFormula = IsConvertToNativeFormula,
                IsConvertToUDFFormula = IsConvertToUDFFormula,
                IsCalculateWorkbook = IsCalculateWorkbook,
                IsForceManualCalculation = IsForceManualCalculation,
                IsConvertQueriesToWebExtensions = IsConvertQueriesToWebExtensions,
                IsRemoveAtlas = IsRemoveAtlas,
                IsRefreshAtlas = IsRefreshAtlas,
                Location = this.Location.Copy()
            };

            return copy;
        }
    }

}
