/*
 * A serializable settings bag for a grid viewer window, holding its position, its size and a
 * nested map of column widths keyed by two strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;


namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    [Serializable]
    public class DataGridViewerSettings
    {
        #region Location and window state

        /// <summary>
        /// Window x-position
        /// </summary>
        private double _x;

        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>
        /// Window y-position
        /// </summary>
        private double _y;

        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        /// Window x-size
        /// </summary>
        private double _width;

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Window y-size
        /// </summary>
        private double _height;

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        #endregion

        #region Grid column width

        /// <summary>
        /// Created empty and exposed with only a getter, so callers fill this one instance in place
        /// and never get null.
        /// </summary>
        private Dictionary<string, Dictionary<string, double>> _columnWidth = new Dictionary<string, Dictionary<string, double>>();

        public Dictionary<string, Dictionary<string, double>> ColumnWidth
        {
            get { return _columnWidth; }
        }

        #endregion
    }
}
