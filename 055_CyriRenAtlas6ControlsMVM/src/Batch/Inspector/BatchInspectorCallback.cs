/*
 * Adapts caller-supplied context and delegates to the IBatchInspectorCallback contract. The
 * constructor stores the controller, the batch task to edit, the navigation and three actions.
 * BatchInspectorViewModel copies these out in its own constructor. Each of the three methods
 * passes its argument unchanged to the matching stored delegate.
 */
using System;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class BatchInspectorCallback : IBatchInspectorCallback
    {
        private readonly Action<BatchTask> _saveAndRun;
        private readonly Action<BatchTask> _saveAndReturn;
        private readonly Action<ShowDialogParameter> _showPopup;

        public BatchInspectorCallback(
            IAtlasController atlas,
            BatchTask batchTask,
            Navigation navigation, 
            Action<BatchTask> saveAndRunCallback,
            Action<BatchTask> saveAndReturnCallback,
            Action<ShowDialogParameter> showPopup)
        {
            Atlas = atlas;
            BatchTask = batchTask;
            Navigation = navigation;
            _saveAndRun = saveAndRunCallback;
            _saveAndReturn = saveAndReturnCallback;
            _showPopup = showPopup;
        }

        public IAtlasController Atlas { get; private set; }

        public BatchTask BatchTask { get; private set; }

        public Navigation Navigation { get; private set; }

        /// <summary>
        /// Nothing guards the delegate, so the action given at construction must be non-null before
        /// this is called. The sample inspector builds this callback with every argument null.
        /// </summary>
        public void SaveAndRun(BatchTask batchTask)
        {
            _saveAndRun(batchTask);
        }

        public void SaveAndReturn(BatchTask batchTask)
        {
            _saveAndReturn(batchTask);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            _showPopup(parameter);
        }
    }
}
