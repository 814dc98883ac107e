/*
 * Turns a task view model into its icon image through ClientUtility.ImageGet. Upload tasks are
 * keyed by their template's query type plus "_local", and action tasks use a fixed key. Anything
 * else, and any failed lookup for a task key, yields the "blank" image.
 */
using System;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace BatchTaskDesigner
{
    public class TemplateIconConverter : IValueConverter
    {
        private static string STR_IMG_ACTIONTASK = "frmFieldSelect";
        private static string STR_IMG_DEFAULT = "blank";

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TaskViewModel taskviewmodel;
            string imgkeyprefix;
            QueryType queryType;
            string imgkey;
            object obj;

            if (value is TaskViewModel)
            {
                taskviewmodel = (TaskViewModel)value;
                if (taskviewmodel.Task != null)
                {
                    imgkeyprefix = string.Empty;
                    if (taskviewmodel.Task is UploadTask)
                    {
                        queryType = ((UploadTask)taskviewmodel.Task).Template.QueryType;
                        imgkey = queryType.ToString();

                        // SQL and QueryFinal share one icon, so both map to the SQL key. Other
                        // query types keep their enum name, e.g. QueryFinal becomes "SQL_local"
                        // while another type T becomes "T_local".
                        switch (queryType)
                        {
                            case QueryType.SQL:
                            case QueryType.QueryFinal:
                                imgkey = QueryType.SQL.ToString();
                                break;
                        }

                        imgkeyprefix = string.Format("{0}_local", imgkey);
                    }
                    else if (taskviewmodel.Task is ActionTask)
                    {
                        // Format with no arguments returns the constant key unchanged.
                        imgkeyprefix = string.Format(STR_IMG_ACTIONTASK);
                    }

                    // An empty prefix means the task is neither an upload nor an action task, so
                    // control drops to the default image below.
                    if (!string.IsNullOrEmpty(imgkeyprefix))
                    {
                        try
                        {
                            obj = ClientUtility.ImageGet(imgkeyprefix);
                        }
                        catch
                        {
                            obj = ClientUtility.ImageGet(STR_IMG_DEFAULT);
                        }

                        return obj;
                    }
                }
            }
            // Reached when the value is not a TaskViewModel, its Task is null, or the task type
            // has no icon key.
            return ClientUtility.ImageGet(STR_IMG_DEFAULT);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
