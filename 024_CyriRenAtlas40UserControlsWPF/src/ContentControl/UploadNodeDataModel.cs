/*
 * Supplies the upload tree's node models and a WPF value converter that chooses an icon for each
 * node. The column-details node derives its display title from its column count and carries a
 * query type. The converter reads that query type (or a column node's Type string), normalises it
 * to an image name and loads a frozen bitmap through ClientUtility.
 */
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    // ----------------------------------------------------------------
    // UPLOAD NODE
    // ----------------------------------------------------------------
    public abstract class UploadNodeDataModel : NodeDataModel, IUploadNodeType
    {
        // PROPERTIES
        public abstract UploadNodeTypes NodeType { get; }
    }

    public class UploadColumnDetailsNode : UploadNodeDataModel
    {
        // PROPERTIES
        private int _numColumns;
        /// <summary>
        /// Title is computed from this count, so the setter announces "Title" rather than the count
        /// itself.
        /// </summary>
        public int NumColumns
        {
            get { return _numColumns; }
            set 
            { 
                _numColumns = value;
                NotifyChanged("Title");
            }
        }

        public string Title
        {
            // For example, NumColumns = 3 gives "Number of columns (3)".
            get { return String.Format(FORMAT, NumColumns); }
        }

        private QueryType _queryType;
        public QueryType QueryType
        {
            get { return _queryType; }
            set 
            { 
                _queryType = value;
                NotifyChanged("QueryType");
            }
        }

        // PROPERTIES
        public override UploadNodeTypes NodeType
        {
            // Fixed per class; callers can identify the node through IUploadNodeType without type
            // checks.
            get { return UploadNodeTypes.ColumnDetails; }
        }

        static string FORMAT = "Number of columns ({0})";
    }

    /// <summary>
    /// One-way converter: ConvertBack throws.
    /// </summary>
    public class UploadIconConverter : IValueConverter
    {
        // METHODS
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage bitmap = null;
            string imgName = "blank";
            // Stays at this cast value unless a title, details or column-details node replaces it.
            QueryType qType = (QueryType)(-1);

            if (value is UploadTitleNode)
            {
                qType = ((UploadTitleNode)value).QueryType;
                // SELECT shares ANDDISTINCT's icon, so a SELECT details node loads the image named
                // "ANDDISTINCT".
                qType = qType == QueryType.SELECT ? QueryType.ANDDISTINCT : qType;
                imgName = qType.ToString();

            }

            if (value is UploadDetailsNode)
            {
                qType = ((UploadDetailsNode)value).QueryType;
                qType = qType == QueryType.SELECT ? QueryType.ANDDISTINCT : qType;
                imgName = qType.ToString(); 
            }

            if (value is UploadColumnDetailsNode)
            {
                qType = ((UploadColumnDetailsNode)value).QueryType;
                qType = qType == QueryType.SELECT ? QueryType.ANDDISTINCT : qType;
                imgName = qType.ToString();
            }

            if (value is UploadColumnNode)
            {
                // Column nodes use their Type string as the image name and leave qType untouched.
                imgName = ((UploadColumnNode)value).Type;
            }

            // Overrides any earlier name, so a title node with OR loads "lookup" rather than "OR".
            if (qType.Equals(QueryType.FILTER) || qType.Equals(QueryType.OR))
            {
                imgName = "lookup";
            }
            // Any value matching none of the branches loads "blank".
            bitmap = ClientUtility.ImageGet(imgName);
            // A null result is returned as-is; a loaded image is frozen so it becomes immutable
            // and can be shared across threads.
            if (bitmap != null)
                bitmap.Freeze();
            return bitmap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
