/*
 * Keeps per-user settings that are serialized with DataContractSerializer. AtlasUserSettings holds
 * scalar preferences plus an AtlasUserDataSource. That object tracks, per connection name, a
 * most-recently-used list of data source list file names, capped at MaxLastUsedSettings. Callers
 * get the live list for a connection through GetDataSourceListFilenames and record a use through
 * AddDataSourceListFilename, which moves the file to the front. DataSourceListCollection and
 * TableSuggestionList group AtlasDataSourceList items under titled lists keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient
{
    [DataContract(Namespace = "http://www.atlas-vendor.example/Atlas6")]
    public class AtlasUserDataSource
    {
        public int MaxLastUsedSettings
        {
            get { return 10; }
        }
        [DataMember]
        private Dictionary<string, List<string>> _dataSourceListFilenames = new Dictionary<string, List<string>>();
        /// <summary>
        /// The null-coalescing getter recreates the dictionary when deserialization leaves the
        /// field null, because DataContractSerializer does not run field initializers.
        /// </summary>
        private Dictionary<string, List<string>> DataSourceListFilenames
        {
            get { return _dataSourceListFilenames ?? (_dataSourceListFilenames = new Dictionary<string, List<string>>()); }
        }

        public List<string> GetDataSourceListFilenames(string connectionName)
        {
            var compoundName = !String.IsNullOrEmpty(connectionName) ? connectionName : String.Empty;

            // A null or empty connection name yields a new list that is never stored, so anything
            // added for it is discarded. Any other name gets a stored list, created on first
            // request and returned by reference, so edits to it persist.
            if (!String.IsNullOrEmpty(compoundName) && !DataSourceListFilenames.ContainsKey(compoundName))
            {
                DataSourceListFilenames[compoundName] = new List<string>();
            }

            if (String.IsNullOrEmpty(compoundName)) return new List<string>();

            return DataSourceListFilenames[compoundName];
        }

        public void AddDataSourceListFilename(string connectionName, string fullFileName)
        {
            var list = GetDataSourceListFilenames(connectionName);

            // Removing before inserting keeps each name once, so re-adding an existing name just
            // moves it to the front. Example: with 10 names stored, adding a new one makes 11, and
            // RemoveRange(10, 1) drops the oldest.
            list.Remove(fullFileName);
            list.Insert(0, fullFileName);

            if (list.Count > MaxLastUsedSettings)
                list.RemoveRange(MaxLastUsedSettings, list.Count - MaxLastUsedSettings);
        }
    }

    [DataContract(Namespace = "http://www.atlas-vendor.example/Atlas6")]
    public class AtlasUserSettings
    {
        public AtlasUserSettings()
        {
        }
        [DataMember]
        public string Version
        {
            // The getter always reports the running version and the setter discards its input, so
            // a stored version is ignored on load and the current one is written on save.
            get { return AtlasVersion.VersionNumber(); }
            set {}
        }
        [DataMember]
        public AtlasUserDataSource DataSource
        {
            get
            {
                // Recreated when deserialization or a caller leaves the field null, so DataSource
                // never returns null.
                return _userDataSource ?? (_userDataSource = new AtlasUserDataSource());
            }
            set { _userDataSource = value; }
        }

        private AtlasUserDataSource _userDataSource = new AtlasUserDataSource();

        [DataMember]
        public string LastActiveWorkspaceTitle { get; set; }
        [DataMember]
        public string LastUsedSuggestionList { get; set; }
        [DataMember]
        public bool IsTabletSupported { get; set; }
        [DataMember]
        public bool IsShowSystemNames { get; set; }
        [DataMember]
        public bool IsKeepCacheIfExists { get; set; }
    }

    [DataContract(Namespace = "http://www.atlas-vendor.example/Atlas6")]
    public class DataSourceListCollection : Dictionary<string, TableSuggestionList> { }
    public class TableSuggestionList : List<AtlasDataSourceList>
    {
        public TableSuggestionList(string title)
        {
            Title = title;
        }
        public string Title { get; set; }
        public bool IsDefault { get; set; }
    }
}
