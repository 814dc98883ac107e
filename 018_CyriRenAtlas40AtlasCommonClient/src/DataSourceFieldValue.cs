using System;
using System.Runtime.Serialization;
using System.Xml;

namespace CyriRen.Atlas40.AtlasCommonClient {
    /// <summary>
    /// Marked for both binary serialization and data contracts through its private fields, so
    /// renaming those fields changes the stored form.
    /// </summary>
    [Serializable()]
    public class DataSourceFieldValue {
        [DataMember]
        private bool _isDrillDownFilter;
        [DataMember]
        private string _dsKey;
        [DataMember]
        private string _fieldname;
        [DataMember]
        private string _fieldValue;

		/// <summary>
		/// Data value holder
		/// </summary>
		/// <param name="dsKey">Datasource key - for convenience</param>
		/// <param name="name">Filtered field</param>
		/// <param name="value">Corresponding value</param>
        public DataSourceFieldValue(string dsKey, string name, string value) {
            DataSourceKey = dsKey;
			FieldName = name;
			FieldValue = value;
        }

        /// <summary>
        /// The datasource key
        /// </summary>
        public string DataSourceKey {
            get { return _dsKey; }
            set { _dsKey = value; }
        }

        /// <summary>
        /// Field name
        /// </summary>
        public string FieldName {
            get { return _fieldname; }
            set { _fieldname = value; }
        }

        /// <summary>
        /// Field Value from the field
        /// </summary>
        public string FieldValue {
            get { return _fieldValue; }
            set { _fieldValue = value; }
        }

        /// <summary>
        /// flag to indicate whether it is sent from a drill down
        /// </summary>
        public bool IsDrillDownFilter {
            get { return _isDrillDownFilter; }
            set { _isDrillDownFilter = value; }
        }

        /// <summary>
        /// Writes only the key, name and value as attributes and leaves out IsDrillDownFilter.
        /// </summary>
        public XmlElement toXML(XmlDocument xmlDoc) {
            XmlElement element = xmlDoc.CreateElement("DataSourceFieldValue");
            element.SetAttribute("DataSourceKey", DataSourceKey);
            element.SetAttribute("FieldName", FieldName);
            element.SetAttribute("FieldValue", FieldValue);
            return element;
        }
    }
}
