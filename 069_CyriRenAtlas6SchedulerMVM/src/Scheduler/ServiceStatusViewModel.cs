/*
 * Bindable status entry for a service, holding a title, a status and an error message. ErrorTitle
 * is derived from the first line of the message. The retry command is enabled only while a retry
 * action is set and the status is Error, and any failure of the retry is shown through the view
 * service.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
  public class ServiceStatusViewModel : ViewModelBase
  {
    private string _title;
    private ServiceStatus _status;
    private string _errorMessage;


    public ServiceStatusViewModel(IViewService viewService)
    {
      ViewService = viewService;
    }


    private IViewService ViewService { get; set; }


    public string Title
    {
      get { return _title; }
      set { Set(() => Title, ref _title, value); }
    }
    public ServiceStatus Status
    {
      get { return _status; }
      set { Set(() => Status, ref _status, value); }
    }


    public Action ErrorRetryAction { get; set; }


    /// <summary>
    /// A new RelayCommand is built on every read, and its can-execute check re-reads
    /// ErrorRetryAction and Status each time.
    /// </summary>
    public RelayCommand RetryCommand
    {
      get
      {
        return new RelayCommand(
          () =>
          {
            try
            {
              ErrorRetryAction?.Invoke();
            }
            catch (Exception ex)
            {
              ViewService.ShowError("Retry failed", ex);
            }
          },
          () => ErrorRetryAction != null && Status == ServiceStatus.Error);
      }
    }
    public string ErrorMessage
    {
      get { return _errorMessage; }
      set
      {
        Set(() => ErrorMessage, ref _errorMessage, value);
        // ErrorTitle has no backing field, so its change is raised here whenever the message
        // changes.
        RaisePropertyChanged(() => ErrorTitle);
      }
    }
    public string ErrorTitle
    {
      get
      {
        // Only "\r\n" splits lines, and empty entries are dropped. For example, "\r\nTimeout\r\nat
        // Load" gives "Timeout", and null or "" gives null.
        return (ErrorMessage ?? "")
          .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
          .FirstOrDefault();
      }
    }
  }
}
