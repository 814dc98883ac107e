/*
 * Turns batch task data into display text for bindings. The status converter maps each task status
 * to a label whose text is looked up once, when the type is first used. The title converter builds
 * a row title from a task view model and adds variable text for action tasks. Both converters work
 * one way only, and ConvertBack throws.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using BatchTaskDesigner;
using System.Collections.Generic;
using System.Windows.Data;
using Task = CyriRen.Atlas40.AtlasCommonClient.BatchUpload.Task;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    // Converter for task state
    public class TaskStatusStringConverter : IValueConverter
    {
        // Defaults
        public static String STR_SUCCESS_ID = "@LBL290";
        /// <summary>
        /// The defaults hold label ids that are passed to the label lookup.
        /// </summary>
        public static String STR_READY_ID = "@LBL66";
        public static String STR_FAILURE_ID = "@LBL327";
        public static String STR_SKIPPED_ID = "@LBL137";
        /// <summary>
        /// These fallback texts are overwritten by the static constructor, so they only show if
        /// code reads them before the lookup finishes.
        /// </summary>
        public static String STR_SUCCESS = "Success";
        public static String STR_READY = "Ready";
        public static String STR_FAILURE = "Failure";
        public static String STR_SKIPPED = "Skipped";

        static TaskStatusStringConverter()
        {
           // The lookup runs once per AppDomain, before the first Convert call, and fills all four
           // display strings from one batch request keyed by the ids above.
           var labels = AtlasLabelResource.GetLabels(
                new List<String>(){STR_SUCCESS_ID, STR_READY_ID, STR_FAILURE_ID, STR_SKIPPED_ID}
                );
            STR_SUCCESS = labels[STR_SUCCESS_ID];
            STR_READY = labels[STR_READY_ID];
            STR_FAILURE = labels[STR_FAILURE_ID];
            STR_SKIPPED = labels[STR_SKIPPED_ID];
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Any value that is not a TaskStatus, including null, yields null rather than an
            // exception, so the bound element shows nothing.
            if (value is TaskStatus)
            {
                TaskStatus status = (TaskStatus) value;
                switch (status)
                {
                    case TaskStatus.Ready:
                        return STR_READY;
                    case TaskStatus.Success:
                        return STR_SUCCESS;
                    case TaskStatus.Failure:
                        return STR_FAILURE;
                    case TaskStatus.Skipped:
                        return STR_SKIPPED;
                    default:
                        // A status outside the four handled cases throws instead of returning
                        // blank text.
                        throw new ArgumentOutOfRangeException();
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BatchRuntimeTaskTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a TaskViewModel, including null, produce an empty title.
            String str = string.Empty;
            TaskViewModel taskDesignItem = value as TaskViewModel;
            if (taskDesignItem != null)
            {
                Task task = taskDesignItem.Task;
                str = taskDesignItem.Title;
                // write title of action tasks
                if (task is ActionTask)
                {
                    // For example, a title "Copy" becomes "Copy " followed by what
                    // VariableToString returns for the task with argument 5, joined by one space.
                    str = string.Format("{0} {1}", str, ActionTask.VariableToString((ActionTask) task,5));
                }
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
