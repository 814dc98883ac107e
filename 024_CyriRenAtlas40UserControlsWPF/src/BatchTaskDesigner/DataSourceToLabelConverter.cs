/*
 * Turns a grouping key into the text shown as a group header. When a data connection is given, the
 * label comes from the "Label" attribute of the cached AOT, looked up by connection name and data
 * source name. If no AOT is found, the data source name is used instead. Without a connection, the
 * data source's own label is used, or its name when that label is null or empty. Any value that is
 * not a data source, or any exception during lookup, gives null; exceptions are written to the
 * event log, not thrown.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

using AtlasDataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;
using AtlasDataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace BatchTaskDesigner
{
    /// <summary>
    /// Converts a data source into its label for grouping
    /// </summary>
    public class DataSourceToLabelConverter : IValueConverter
    {
        private readonly ClientServiceResilientProxy _client;
        private readonly AtlasDataConnection _dataConnection;

        public DataSourceToLabelConverter(ClientServiceResilientProxy client, AtlasDataConnection dataConnection)
        {
            _client = client;
            _dataConnection = dataConnection;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string label = null;
            if (value is AtlasDataSource)
            {
                try
                {
                    var dataSource = (AtlasDataSource)value;
                    if (_dataConnection != null)
                    {
                        // use the label from the AOT of the selected data connection
                        var aot = CyriRen.Atlas40.UserControlsWPF.StandAloneControl.AOTCache.GetAot(_client, _dataConnection.ConnectionName, dataSource.Name);
                        label = aot != null ? aot.Attributes["Label"] : dataSource.Name;
                    }
                    else
                    {
                        label = string.IsNullOrEmpty(dataSource.Label) ? dataSource.Name : dataSource.Label;
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                    label = null;
                }
            }

            return label;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only: a header label cannot be turned back into a data source.
            throw new NotSupportedException();
        }
    }
}
