/*
 * Static helpers for the Atlas client. They read a theme number from the registry, load data
 * source and user settings, and resolve query references to values held in UI controls. They also
 * build pack URIs for images, and format, sort and expand report values. Reference resolution goes
 * through the shared GetReferenceValue delegate, which the host must assign before ResolveValue is
 * called; ResolveRangeReference checks for it instead. The list and grouping helpers choose a
 * generic helper from the runtime type name of a sample value, closing it over string, DateTime,
 * double, int or long, and throw for any other type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public static class ClientUtility
    {
        #region Office Theme
        /// <summary>
        /// Composite format for pack URIs into the resources assembly: {0} is the image name, {1} a
        /// size suffix and {2} the extension. For example, ImageStringGet("save", ImageSize._16,
        /// ImageType.png) yields .../images/save_16.png, while ImageGet passes an empty suffix and
        /// ico, giving .../images/save.ico.
        /// </summary>
        public const string IMAGE_RESOURCE_LOCATION = @"pack://application:,,,/CyriRen.Atlas40.Resources;component/images/{0}{1}.{2}";

        /// <summary>
        /// Returns the Theme value stored under the current user's 14.0 Common key, falling back to
        /// the 12.0 key only when the 14.0 key is absent. With neither key, or no Theme value, it
        /// returns 1.
        /// </summary>
        public static int OfficeTheme()
        {
            int officeThemeValue = 1;

            try
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\14.0\Common");
                if (registryKey == null)
                {
                    registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\12.0\Common");
                }

                if (registryKey != null)
                {
                    object value = registryKey.GetValue("Theme");
                    if (value != null)
                    {
                        // The unboxing cast succeeds only for an int (a registry DWORD). Any other
                        // kind of value throws, is logged as a warning below, and the default 1 is
                        // returned.
                        officeThemeValue = (int)value;
                    }
                }
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write(string.Format("Exception: AtlasCommonClient.OfficeTheme()\r\n{0}\n\r{1} ", exception.Message, exception.InnerException),
                                    System.Diagnostics.EventLogEntryType.Warning);
            }
            return officeThemeValue;
        }
        #endregion

        #region Client Settings
        /// <summary>
        /// Loads or creates the data source settings at the current default location.
        /// </summary>
        public static AtlasDataSourceSettings GenerateDataSources()
        {
            return GenerateDataSources(AtlasDataSourceSettings.CurrentDataSourceLocation);
        }

        public static AtlasDataSourceSettings GenerateDataSources(string dataSourceFilename)
        {
            return AtlasDataSourceSettings.LoadOrCreate(dataSourceFilename);
        }

        /// <summary>
        /// Returns the stored user settings, or a new default AtlasUserSettings when Load returns
        /// null, so the result is not null.
        /// </summary>
        public static AtlasUserSettings LoadUserSettings()
        {
            AtlasUserSettings settings = AtlasUserSettings.Load();

            if (settings == null)
            {
                StringBuilder message = new StringBuilder();
                message.AppendFormat("User settings file not found.{0}", Environment.NewLine);
                message.AppendFormat("A new user settings file has been created.");
                settings = new AtlasUserSettings();
            }

            return settings;
        }
        #endregion

        #region Query
        /// <summary>
        /// Reduces the values with the matching LINQ aggregate; for example, Max over {3, 9, 4}
        /// gives 9 and Average gives 5.33. On an empty list, Count returns 0 and Sum returns 0, but
        /// Average, Max and Min throw InvalidOperationException. Any Aggregation value not listed
        /// in the switch yields 0.
        /// </summary>
        public static double Aggregate(Aggregation aggregation, List<double> fieldValues)
        {
            double aggregatedValue = 0;
            switch (aggregation)
            {
                case Aggregation.Average:
                    {
                        aggregatedValue = fieldValues.Average();
                        break;
                    }
                case Aggregation.Count:
                    {
                        aggregatedValue = fieldValues.Count();
                        break;
                    }
                case Aggregation.Max:
                    {
                        aggregatedValue = fieldValues.Max();
                        break;
                    }
                case Aggregation.Min:
                    {
                        aggregatedValue = fieldValues.Min();
                        break;
                    }
                case Aggregation.Sum:
                    {
                        aggregatedValue = fieldValues.Sum();
                        break;
                    }
            }

            return aggregatedValue;
        }

        /// <summary>
        /// Signature of the callback that ResolveRangeReference uses to look up a display label for
        /// a range field when it records a reference error.
        /// </summary>
        public delegate string GetFieldLabelFromNameDelegate(string connectionName, DataSource datasource, string fieldName);

        /// <summary>
        /// Size suffixes for image URIs. The enum names are formatted verbatim, so _16 puts the
        /// text "_16" into the file name.
        /// </summary>
        public enum ImageSize { _16, _24 }

        /// <summary>
        /// Formatted verbatim into the extension slot of IMAGE_RESOURCE_LOCATION, so png gives
        /// ".png".
        /// </summary>
        public enum ImageType { ico, png, Control, Query, Blue }

        /// <summary>
        /// Shared static callback set by the host. As called below, it takes a control name, a cell
        /// name and the selection flag, writes the value to an out parameter and returns whether
        /// the lookup succeeded.
        /// </summary>
        public static RetrieveRangeReferenceDelegate GetReferenceValue { get; set; }

        /// <summary>
        /// Rewrites query metadata in place from reference attributes. A RefersTo attribute on the
        /// data connection replaces the connection Name with the resolved control value, and a
        /// Rename attribute fills the Label attribute. A Rename starting with "=" is resolved as a
        /// control reference; any other Rename is copied literally, so Rename "Sales" gives Label
        /// "Sales".
        /// </summary>
        public static void ResolveAttributeReference(Query query, bool isResolveFromSelection)
        {
            if (query.DataConnection.Attributes.ContainsKey("RefersTo"))
            {
                // The RefersTo text is passed as it stands, because ResolveValue strips the
                // leading "=" itself.
                query.DataConnection.Name = ClientUtility.ResolveValue(query.DataConnection.Attributes["RefersTo"], isResolveFromSelection);
            }

            if (query.Attributes.ContainsKey(AtlasQueryAttributeName.Rename))
            {
                string attributeValue = query.Attributes[AtlasQueryAttributeName.Rename];
                if (attributeValue.StartsWith("="))
                {
                    query.Attributes[AtlasQueryAttributeName.Label] = ClientUtility.ResolveValue(attributeValue, isResolveFromSelection);
                }
                else
                {
                    query.Attributes[AtlasQueryAttributeName.Label] = query.Attributes[AtlasQueryAttributeName.Rename];
                }
            }
        }

        /// <summary>
        /// /Get control value from attribute refersTo value. example: '=Grid.Cell1'
        /// </summary>
        /// <param name="controlName">Attribute RefersTo value</param>
        /// <param name="isResolveFromSelection">Is resolve from selection value</param>
        /// <returns>Display value from UI control. example: '10'</returns>
        public static string ResolveValue(string controlName, bool isResolveFromSelection)
        {
            // For example, "=Grid.Cell1" gives the control reference "Grid.Cell1" and the cell
            // name "Cell1". Only "Grid" is passed as the control name.
            controlName = Regex.Replace(controlName, "^=(.*?)$", "$1"); // Remove '=' character if it exist
            // Segments after the second are ignored, so "=Grid.Cell1.X" still reads Cell1.
            string[] splitControlReference = controlName.Split('.');
            // Without a dot the cell name is empty and the whole text is used as the control name.
            string cellName = (splitControlReference.Length > 1) ? splitControlReference[1] : string.Empty;

            string referenceValue;
            // GetReferenceValue must already be assigned. Its success flag is ignored here, and
            // whatever it wrote to the out value is returned.
            GetReferenceValue(splitControlReference[0], cellName, isResolveFromSelection, out referenceValue);

            return referenceValue;
        }

        /// <summary>
        /// Fills the Value of each range field that carries a RefersTo attribute, across every data
        /// source, from the referenced control cell via GetReferenceValue. Returns true only if
        /// every such reference resolved. Each failed lookup adds to referenceErrors a FieldString
        /// holding the field's value, with a Label obtained from getFieldLabelFromName. When
        /// GetReferenceValue is unset, the method returns false without recording errors and leaves
        /// the values unchanged.
        /// </summary>
        public static bool ResolveRangeReference(Query query, bool isResolveFromSelection, out List<FieldString> referenceErrors, GetFieldLabelFromNameDelegate getFieldLabelFromName)
        {
            bool allFilterResolved = true;
            // Always a new list, so callers get an empty list rather than null when everything
            // resolves.
            referenceErrors = new List<FieldString>();

            foreach (DataSource dataSource in query.DataSources)
            {
                Dictionary<string, CyriRen.Atlas40.AtlasCommon.Type.Field> rangeFields = dataSource.RangeFields;
                if (rangeFields != null)
                {
                    foreach (CyriRen.Atlas40.AtlasCommon.Type.Field rangeField in rangeFields.Values)
                    {
                        if (rangeField.Attributes.ContainsKey("RefersTo"))
                        {
                            string referenceString = rangeField.Attributes["RefersTo"];

                            string controlName;
                            string cellName;
                            // Parsing fails only for an empty RefersTo string; such fields are
                            // skipped and do not affect the result.
                            bool isParsed = ClientUtility.ParseReferenceString(referenceString, out controlName, out cellName);
                            if (isParsed)
                            {
                                if (GetReferenceValue != null)
                                {
                                    string values;
                                    bool IsSuccess = GetReferenceValue(controlName, cellName, isResolveFromSelection, out values);
                                    if (!IsSuccess)
                                    {
                                        // Even on failure the field takes whatever the callback
                                        // returned, and the error entry is built from that value.
                                        rangeField.Value = values;
                                        string rangeFieldLabel = getFieldLabelFromName(query.DataConnection.Name, dataSource, rangeField.Name);

                                        FieldString fs = new FieldString(rangeField.Value, dataSource, rangeField.Name);
                                        fs.Attributes["Label"] = rangeFieldLabel;
                                        referenceErrors.Add(fs);

                                        allFilterResolved = false;
                                    }
                                    else
                                    {
                                        rangeField.Value = values;
                                    }
                                }
                                else
                                {
                                    // Without a resolver the filter cannot be filled. This counts
                                    // as unresolved but produces no error entry.
                                    allFilterResolved = false;
                                }
                            }
                        }
                    }
                }
            }

            return allFilterResolved;
        }

        /// <summary>
        /// Splits a reference such as "=Grid.Cell1" into the control name "Grid" and the attribute
        /// name "Cell1". Every "=" is removed from the control part, and any text after a second
        /// dot is dropped. Because string.Split returns at least one element, the only false result
        /// comes from an empty string, which leaves both outputs empty.
        /// </summary>
        public static bool ParseReferenceString(string referenceString, out string controlName, out string attributeName)
        {
            controlName = string.Empty;
            attributeName = string.Empty;
            bool isResolved = false;

            if (referenceString.Length > 0)
            {
                string[] names = referenceString.Split('.');
                if (names.Length > 0)
                {
                    isResolved = true;
                    controlName = names[0].Replace("=", string.Empty);
                    attributeName = (names.Length > 1) ? names[1] : string.Empty;
                }
            }

            return isResolved;
        }
        #endregion

        #region Client Tools
        /// <summary>
        /// Loads the .ico image of the given name from the resources assembly, with no size suffix.
        /// A null name returns null. If building the image throws, the "blank" icon is loaded
        /// instead and the failure is logged; if that fallback also throws, its exception
        /// propagates.
        /// </summary>
        public static BitmapImage ImageGet(string image)
        {
            BitmapImage bitmapImage = null;

            if (image != null)
            {
                string imagePath = string.Format(IMAGE_RESOURCE_LOCATION, image, string.Empty, ClientUtility.ImageType.ico);

                try
                {
                    bitmapImage = new BitmapImage(new Uri(imagePath));
                }
                catch (Exception exception)
                {
                    bitmapImage = new BitmapImage(new Uri(string.Format(IMAGE_RESOURCE_LOCATION, "blank", string.Empty, ClientUtility.ImageType.ico)));
                    AtlasEventLog.Write(string.Format("Failed to load image: {0} ({1})", image, imagePath), exception);
                }
            }

            return bitmapImage;
        }

        /// <summary>
        /// Builds the pack URI string without loading anything; for example, ("save", _24, png)
        /// gives .../images/save_24.png.
        /// </summary>
        public static string ImageStringGet(string image, ClientUtility.ImageSize imageSize, ClientUtility.ImageType imageType)
        {
            return string.Format(IMAGE_RESOURCE_LOCATION, image, imageSize, imageType);
        }

        /// <summary>
        /// Defaults to a 16-unit square icon.
        /// </summary>
        public static Image IconGet(string image)
        {
            return IconGet(image, 16);
        }

        public static Image IconGet(string image, double width)
        {
            Image iconImage = new Image();
            // The icon is square: width sets both dimensions.
            iconImage.Height = iconImage.Width = width;
            iconImage.Source = ImageGet(image);

            return iconImage;
        }
        #endregion

        #region Report
        /// <summary>
        /// Tests membership through ListContain&lt;T&gt;, chosen by the runtime type of value
        /// (string, DateTime, double, int or long). value must not be null, since GetType is called
        /// on it, and any other type throws.
        /// </summary>
        internal static bool ListContains(List<object> list, object value)
        {
            bool contains = false;

            switch (value.GetType().ToString())
            {
                case "System.String":
                    {
                        ListContain<string> listContain = new ListContain<string>();
                        contains = listContain.Contains(list, value);
                        break;
                    }
                case "System.DateTime":
                    {
                        ListContain<DateTime> listContain = new ListContain<DateTime>();
                        contains = listContain.Contains(list, value);
                        break;
                    }
                case "System.Double":
                    {
                        ListContain<double> listContain = new ListContain<double>();
                        contains = listContain.Contains(list, value);
                        break;
                    }
                case "System.Int32":
                    {
                        ListContain<int> listContain = new ListContain<int>();
                        contains = listContain.Contains(list, value);
                        break;
                    }
                case "System.Int64":
                    {
                        ListContain<long> listContain = new ListContain<long>();
                        contains = listContain.Contains(list, value);
                        break;
                    }
                default:
                    {
                        throw new Exception(string.Format("CientUtility.ListContains: Unsupported data type {0}", value.GetType()));
                    }
            }

            return contains;
        }

        /// <summary>
        /// Sorts according to the runtime type of the first element and assumes the rest share it.
        /// An empty list returns a new empty list. Strings are sorted in place, so the caller's
        /// list is modified and returned as the same instance; the other cases return whatever
        /// ListSort&lt;T&gt;.Sort produces.
        /// </summary>
        internal static List<object> ListSort(List<object> list)
        {
            List<object> sortedList = new List<object>();
            if (!list.Count.Equals(0))
            {
                switch (list[0].GetType().ToString())
                {
                    case "System.String":
                        {
                            sortedList = list;
                            // List<object>.Sort uses the default comparer, which calls the
                            // elements' IComparable. A non-string element later in the list makes
                            // that comparison throw.
                            sortedList.Sort();
                            break;
                        }
                    case "System.DateTime":
                        {
                            ListSort<DateTime> listSort = new ListSort<DateTime>();
                            sortedList = listSort.Sort(list);
                            break;
                        }
                    case "System.Double":
                        {
                            ListSort<double> listSort = new ListSort<double>();
                            sortedList = listSort.Sort(list);
                            break;
                        }
                    case "System.Int32":
                        {
                            ListSort<int> listSort = new ListSort<int>();
                            sortedList = listSort.Sort(list);
                            break;
                        }
                    case "System.Int64":
                        {
                            ListSort<long> listSort = new ListSort<long>();
                            sortedList = listSort.Sort(list);
                            break;
                        }
                    default:
                        {
                            throw new Exception(string.Format("CientUtility.ListSort: Unsupported data type {0}", list[0].GetType()));
                        }
                }
            }
            return sortedList;
        }

        /// <summary>
        /// Returns an empty string for a null date in a single-field Date column; otherwise it
        /// formats value with the column's FormatString.
        /// </summary>
        internal static string ToString(Column column, object value)
        {
            string convertedValue = string.Empty;

            if (!NullDate(column, value))
            {
                convertedValue = ToString(column.FormatString, value);
            }

            return convertedValue;
        }

        internal static bool NullDate(Column column, object value)
        {
            // True only when the column has exactly one field, that field's Type is "Date", and
            // the value is DBNull or default(DateTime), which is 1 January 0001. Columns with
            // several fields never count as null dates.
            return column.Fields.Count.Equals(1) && column.Fields[0].Type.Equals("Date") && (value.GetType().ToString().Equals("System.DBNull") || value.Equals(new DateTime()));
        }

        /// <summary>
        /// Converts a value to display text, and a null value gives an empty string. Without a
        /// format string, a DateTime prints as a short date in the current culture, except
        /// default(DateTime), which prints as empty; other values use ToString. With a format
        /// string, it is applied as a composite format in the current thread culture, so it needs a
        /// placeholder: "{0:N2}" with 1234.5 gives "1,234.50" under en-US.
        /// </summary>
        internal static string ToString(string formatString, object value)
        {
            string convertedValue = string.Empty;
            if (value != null)
            {
                if (formatString == null || formatString.Length.Equals(0))
                {
                    switch (value.GetType().ToString())
                    {
                        case "System.DateTime":
                            {
                                if (!value.Equals(new DateTime()))
                                {
                                    convertedValue = ((DateTime)value).ToShortDateString();
                                }
                                break;
                            }
                        default:
                            {
                                convertedValue = value.ToString();
                                break;
                            }
                    }
                }
                else
                {
                    convertedValue = string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, formatString, value);
                }
            }
            return convertedValue;
        }

        public static string GetObjectValueAsString(object obj)
        {
            return obj.ToString();
        }

        /// <summary>
        /// Builds grouping items for a column through DataRoundingValues&lt;T&gt;, chosen by the
        /// runtime type of a sample value. The sample is the column's field in the first valid
        /// record, or itemValue when there are no records. If the sample is null and the column has
        /// an AsOf or AsOfDateTime attribute, that attribute's date decides the type, with AsOf
        /// taking precedence. Only the type comes from that date; the constructor still receives
        /// the original itemValue. A null sample without those attributes yields an empty list, and
        /// DBNull maps to DataRoundingValues&lt;object&gt;.
        /// </summary>
        internal static List<Report.GroupItem> DataRoundingValues(Column column, DataView validRecords, bool showAll, object itemValue, Column.DataRoundingType parentDataRoundingType, PeriodResult _periodResult)
        {
            List<Report.GroupItem> groupItem = new List<Report.GroupItem>();

            // The row indexer returns DBNull rather than null for an empty cell, so a null sample
            // can only come from itemValue when no records exist.
            object value = (validRecords.Count.Equals(0)) ? itemValue : validRecords[0][column.FieldKey];

            if (value == null && (column.Attributes.ContainsKey(AtlasCommon.ColumnAttributes.AsOf) || column.Attributes.ContainsKey(AtlasCommon.ColumnAttributes.AsOfDateTime)))
            {
                if (column.Attributes.ContainsKey(AtlasCommon.ColumnAttributes.AsOf))
                {
                    // Convert.ToDateTime parses the attribute text in the current culture and
                    // throws if the text is not a date.
                    value = Convert.ToDateTime(column.Attributes[AtlasCommon.ColumnAttributes.AsOf]);
                }
                else if (column.Attributes.ContainsKey(AtlasCommon.ColumnAttributes.AsOfDateTime))
                {
                    value = Convert.ToDateTime(column.Attributes[AtlasCommon.ColumnAttributes.AsOfDateTime]);
                }
            }

            if (value != null)
            {
                switch (value.GetType().ToString())
                {
                    case "System.String":
                        {
                            DataRoundingValues<string> dataRoundingPeriodAll = new DataRoundingValues<string>(column, validRecords, showAll, itemValue, parentDataRoundingType, _periodResult);
                            groupItem = dataRoundingPeriodAll.GroupItemValues;
                            break;
                        }
                    case "System.DateTime":
                        {
                            DataRoundingValues<DateTime> dataRoundingPeriodAll = new DataRoundingValues<DateTime>(column, validRecords, showAll, itemValue, parentDataRoundingType, _periodResult);
                            groupItem = dataRoundingPeriodAll.GroupItemValues;
                            break;
                        }
                    case "System.Double":
                        {
                            DataRoundingValues<double> dataRoundingPeriodAll = new DataRoundingValues<double>(column, validRecords, showAll, itemValue, parentDataRoundingType, _periodResult);
                            groupItem = dataRoundingPeriodAll.GroupItemValues;
                            break;
                        }
                    case "System.Int32":
                        {
                            DataRoundingValues<int> dataRoundingPeriodAll = new DataRoundingValues<int>(column, validRecords, showAll, itemValue, parentDataRoundingType, _periodResult);
                            groupItem = dataRoundingPeriodAll.GroupItemValues;
                            break;
                        }
                    case "System.Int64":
                        {
                            DataRoundingValues<long> dataRoundingPeriodAll = new DataRoundingValues<long>(column, validRecords, showAll, itemValue, parentDataRoundingType, _periodResult);
                            groupItem = dataRoundingPeriodAll.GroupItemValues;
                            break;
                        }
                    case "System.DBNull":
                        {
                            DataRoundingValues<object> dataRoundingPeriodAll = new DataRoundingValues<object>(column, validRecords, showAll, itemValue, parentDataRoundingType, _periodResult);
                            groupItem = dataRoundingPeriodAll.GroupItemValues;
                            break;
                        }
                    default:
                        {
                            throw new Exception(string.Format("CientUtility.DataRoundingPeriodsAll: Unsupported data type {0}", value.GetType()));
                        }
                }
            }

            return groupItem;
        }

        /// <summary>
        /// Hands the list to DataRoundingValues&lt;T&gt;, chosen by the runtime type of the first
        /// element, and returns that helper's List. An empty input returns a new empty list, and
        /// types not listed throw.
        /// </summary>
        internal static List<object> AddMissingValues(List<object> list, Column.DataRoundingType dataGroupingType, PeriodResult periodResult)
        {
            List<object> completeList = new List<object>();

            if (!list.Count.Equals(0))
            {
                switch (list[0].GetType().ToString())
                {
                    case "System.String":
                        {
                            DataRoundingValues<string> dataRoundingValues = new DataRoundingValues<string>(list, dataGroupingType, periodResult);
                            completeList = dataRoundingValues.List;
                            break;
                        }
                    case "System.DateTime":
                        {
                            DataRoundingValues<DateTime> dataRoundingValues = new DataRoundingValues<DateTime>(list, dataGroupingType, periodResult);
                            completeList = dataRoundingValues.List;
                            break;
                        }
                    case "System.Double":
                        {
                            DataRoundingValues<double> dataRoundingValues = new DataRoundingValues<double>(list, dataGroupingType, periodResult);
                            completeList = dataRoundingValues.List;
                            break;
                        }
                    case "System.Int32":
                        {
                            DataRoundingValues<int> dataRoundingValues = new DataRoundingValues<int>(list, dataGroupingType, periodResult);
                            completeList = dataRoundingValues.List;
                            break;
                        }
                    case "System.Int64":
                        {
                            DataRoundingValues<long> dataRoundingValues = new DataRoundingValues<long>(list, dataGroupingType, periodResult);
                            completeList = dataRoundingValues.List;
                            break;
                        }
                    default:
                        {
                            throw new Exception(string.Format("CientUtility.AddMissingValues: Unsupported data type {0}", list[0].GetType()));
                        }
                }
            }
            return completeList;
        }

        /// <summary>
        /// Uses the same dispatch as AddMissingValues, but keyed on the type of objectValue, and
        /// calls AllValues on a default-constructed helper. Unlike DataRoundingValues there is no
        /// DBNull case, so DBNull input throws, and null input throws on GetType.
        /// </summary>
        internal static List<object> AllValues(object objectValue, Column column, Column.DataRoundingType parentDataGroupingType, PeriodResult periodResult)
        {
            List<object> list = new List<object>();

            switch (objectValue.GetType().ToString())
            {
                case "System.String":
                    {
                        DataRoundingValues<string> dataRoundingValues = new DataRoundingValues<string>();
                        dataRoundingValues.AllValues(objectValue, column, parentDataGroupingType, periodResult);
                        list = dataRoundingValues.List;
                        break;
                    }
                case "System.DateTime":
                    {
                        DataRoundingValues<DateTime> dataRoundingValues = new DataRoundingValues<DateTime>();
                        dataRoundingValues.AllValues(objectValue, column, parentDataGroupingType, periodResult);
                        list = dataRoundingValues.List;
                        break;
                    }
                case "System.Double":
                    {
                        DataRoundingValues<double> dataRoundingValues = new DataRoundingValues<double>();
                        dataRoundingValues.AllValues(objectValue, column, parentDataGroupingType, periodResult);
                        list = dataRoundingValues.List;
                        break;
                    }
                case "System.Int32":
                    {
                        DataRoundingValues<int> dataRoundingValues = new DataRoundingValues<int>();
                        dataRoundingValues.AllValues(objectValue, column, parentDataGroupingType, periodResult);
                        list = dataRoundingValues.List;
                        break;
                    }
                case "System.Int64":
                    {
                        DataRoundingValues<long> dataRoundingValues = new DataRoundingValues<long>();
                        dataRoundingValues.AllValues(objectValue, column, parentDataGroupingType, periodResult);
                        list = dataRoundingValues.List;
                        break;
                    }
                default:
                    {
                        throw new Exception(string.Format("CientUtility.AllValues: Unsupported data type {0}", objectValue.GetType()));
                    }
            }

            return list;
        }
        #endregion
    }
}
