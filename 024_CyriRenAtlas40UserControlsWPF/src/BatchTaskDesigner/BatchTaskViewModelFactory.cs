/*
 * Builds the view model for a batch Task by checking its runtime type. An UploadTask gets an
 * UploadTaskViewModel, an ActionTask gets an ActionTaskViewModel, and any other Task, or null,
 * yields null. The three overloads differ only in the constructor arguments they pass on.
 */
namespace BatchTaskDesigner
{
    using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;

    /// <summary>
    /// Concrete factory to create a TaskViewModel class <see cref="TaskViewModel"/> and declared subtypes.
    /// </summary>
    public static class BatchTaskViewModelFactory
    {
        /// <summary>
        /// Passes the selection object on so that the view model can work with it.
        /// </summary>
        public static TaskViewModel Create(Task task, IBatchTaskModelSelection taskSelection)
        {
            UploadTask uploadTask = task as UploadTask;
            if (uploadTask != null)
                return new UploadTaskViewModel(uploadTask, taskSelection);

            ActionTask actionTask = task as ActionTask;
            if (actionTask != null)
                return new ActionTaskViewModel(actionTask, taskSelection);

            // Callers must handle null, which is returned for a null task or for any Task that is
            // neither of the two checked types.
            return null;
        }

        /// <summary>
        /// Passes only the task, with no selection object and no expansion state.
        /// </summary>
        public static TaskViewModel Create(Task task)
        {
            UploadTask uploadTask = task as UploadTask;
            if (uploadTask != null)
                return new UploadTaskViewModel(uploadTask);

            ActionTask actionTask = task as ActionTask;
            if (actionTask != null)
                return new ActionTaskViewModel(actionTask);

            return null;
        }

        /// <summary>
        /// Also passes defaultIsExpanded to whichever view-model constructor is chosen.
        /// </summary>
        public static TaskViewModel Create(Task task, bool defaultIsExpanded, IBatchTaskModelSelection taskSelection)
        {
            UploadTask uploadTask = task as UploadTask;
            if (uploadTask != null)
                return new UploadTaskViewModel(uploadTask, defaultIsExpanded, taskSelection);

            ActionTask actionTask = task as ActionTask;
            if (actionTask != null)
                return new ActionTaskViewModel(actionTask, defaultIsExpanded, taskSelection);

            return null;
        }
    }
}
