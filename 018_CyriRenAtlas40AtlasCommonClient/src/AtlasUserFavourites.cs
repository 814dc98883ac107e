/*
 * Keeps two serializable lists of user favourites, labels and field names, each handled by the
 * same exists, add and remove trio, so the add methods never insert a value that is already
 * present.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class AtlasUserFavourites
    {
        private List<string> _labels = new List<string>();

        [DataMember]
        public List<string> Labels
        {
            // Rebuilds the list when null was assigned, so the helpers below never see null.
            get { return _labels ?? (_labels = new List<string>()); }
            set { _labels = value; }
        }

        public bool LabelExists(string label)
        {
            // Uses the list's default string equality, which is case-sensitive.
            return Labels.Contains(label);
        }

        public void AddLabel(string label)
        {
            if (!LabelExists(label))
            {
                Labels.Add(label);
            }
        }

        public void RemoveLabel(string label)
        {
            // Removes only the first match and does nothing when the label is absent.
            Labels.Remove(label);
        }

        private List<string> _fieldNames = new List<string>();

        [DataMember]
        public List<string> FieldNames
        {
            get { return _fieldNames ?? (_fieldNames = new List<string>()); }
            set { _fieldNames = value; }
        }

        public bool FieldNameExists(string fieldName)
        {
            return FieldNames.Contains(fieldName);
        }

        public void AddFieldName(string fieldName)
        {
            if (!FieldNameExists(fieldName))
            {
                FieldNames.Add(fieldName);
            }
        }

        public void RemoveFieldName(string fieldName)
        {
            FieldNames.Remove(fieldName);
        }
    }
}
