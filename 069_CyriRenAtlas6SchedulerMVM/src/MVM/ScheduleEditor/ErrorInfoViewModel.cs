/*
 * Holds one combined error message for display. HasError and the visibility both depend only on
 * whether the message has any non-whitespace text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor
{
    public class ErrorInfoViewModel: ViewModelBase
    {
        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                Set(() => Message, ref _Message, value);
                // Visibility is derived from Message, so it is raised whenever Message is set.
                RaisePropertyChanged(()=>ErrorMessageVisibility);
            }
        }

        public Visibility ErrorMessageVisibility
        {
            get
            {
                if (!HasError) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(Message);

        public void SetErrors(IEnumerable<string> errorMessages)
        {
            // Non-blank messages are joined with CRLF. For inputs null, "A" and "" the result is
            // "A". If every input is blank the result is empty, so HasError is false.
            string message = string.Join("\r\n", errorMessages.Where(s => !string.IsNullOrWhiteSpace(s)));
            Message = message;
        }

    }
}
