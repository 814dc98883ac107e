/*
 * Holds a path of integer indices that converts to a string of underscore-prefixed numbers and
 * back, parsing whatever follows a "_Table" marker and one further character.
 */
using System;
using System.Text;


namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    [Serializable]
    public class Reference
    {
        private const char JOIN_CHAR = '_';

        private int[] _reference;

        public Reference(int[] reference)
        {
            _reference = reference;

        }

        public Reference(String referenceString)
        {
            // Example: "Sheet_Table_4_7" skips "_Table" and the next "_", leaving "4_7", which
            // parses to {4, 7}. A string without the marker leaves the array null, and a
            // non-numeric part makes Convert.ToInt32 throw.
            if (referenceString != null && !referenceString.IndexOf("_Table").Equals(-1))
            {
                string[] refArray = referenceString.Substring(referenceString.IndexOf("_Table") +
                                                      "_Table".Length + 1).Split('_'); 
                _reference = new int[refArray.Length];
                for (int i = 0; i < refArray.Length; i++)
                {
                    _reference[i] = Convert.ToInt32(refArray[i]);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder refStr = new StringBuilder();
            if (_reference != null)
            {
                for (int i = 0; i < _reference.Length; i++)
                {
                    // Example: {4, 7} gives "_4_7"; a null array gives an empty string.
                    refStr.Append(JOIN_CHAR).Append(_reference[i]);
                }
            }

            return refStr.ToString();
        }

        public string ToString(int length)
        {
            StringBuilder refStr = new StringBuilder();
            // Appends the indices from 0 through length inclusive, so length 0 with {4, 7} gives
            // "_4".
            for (int i = 0; i <= length; i++)
            {
                refStr.Append(JOIN_CHAR).Append(_reference[i]);
            }

            return refStr.ToString();
        }

        public int Length
        {
            get
            {
                return _reference ==null? 0:_reference.Length;
            }
        }
    }
}
