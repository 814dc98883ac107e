/*
 * Holds a project's Id and its drill-down flag. Assigning an Id checks that it is non-empty, and
 * reading the flag gives true when it was never set.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
    [DataContract(IsReference = false, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ProjectDetails
    {
        private string _id;

        [DataMember]
        public string Id
        {
            get { return _id; }
            set
            {
                // The value is stored before the check, so after a throw _id still holds the null
                // or empty value.
                _id = value;
                if (string.IsNullOrEmpty(_id))
                    throw new NullReferenceException("Project ID cannot be null or empty");
            }
        }

        private bool? _isFormulaDrillDown;

        [DataMember]
        public bool? IsFormulaDrillDown
        {
            get
            {
                // Null is replaced with true and written back, so this getter never returns null.
                // Because serialization reads through this getter, an unset flag is also written
                // out as true.
                if (!_isFormulaDrillDown.HasValue)
                    _isFormulaDrillDown = true;

                return _isFormulaDrillDown;
            }
            set { _isFormulaDrillDown = value; }
        }

        /// <summary>
        /// Because the getter never returns null, the result is the stored flag, or true when none
        /// was set. For example, an unset flag gives true and false gives false.
        /// </summary>
        public bool IsFormula()
        {
            if (!IsFormulaDrillDown.HasValue)
                return true;

            return IsFormulaDrillDown.Value;
        }
    }
}
