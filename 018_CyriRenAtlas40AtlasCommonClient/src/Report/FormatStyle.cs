/*
 * Holds a style's label, name and Present flag as plain mutable properties. New instances start
 * with empty strings and Present false, and no setter checks or rejects values, so null can still
 * be assigned.
 */
using System;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class FormatStyle
    {
        private string _label = String.Empty;
        private string _name = String.Empty;
        private bool _present = false;

        #region Properties
        public string Label
        {
            get 
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool Present
        {
            get
            {
                return _present;
            }
            set
            {
                _present = value;
            }
        }
        #endregion

    }
}
