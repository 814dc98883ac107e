/*
 * Wraps a scheduler service client so that each call gets one retry on a freshly built connection.
 * The constructor stores the callback and then builds `Proxy` from it. Every public method passes
 * its call to `Run`. If the call throws, `Run` closes the proxy, creates a new one with the same
 * callback and invokes the call once more. `HandleFaultedInstance` uses the same rebuild sequence.
 */
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using System;

namespace CyriRen.Atlas6.Client.Shared.Proxy
{
    public class SchedulerServiceResilientProxy : ResilientProxy<SchedulerServiceClient, ISchedulerServiceClient>, ISchedulerServiceClient, ISchedulerService
    {
        #region Constructors

        public SchedulerServiceResilientProxy(ISchedulerServiceCallback callback)
        {
            // The callback must be assigned before `InitClient`, because the client proxy is
            // created from it; in the other order the first proxy would receive a null callback.
            Callback = callback;
            InitClient();
        }

        #endregion Constructors

        #region Public Methods

        public bool RefreshFile(string fileName, string profileName)
        {
            return Run<bool>(() => Proxy.RefreshFile(fileName, profileName));
        }

        public string Ping(string message)
        {
            return Run<string>(() => Proxy.Ping(message));
        }

        #endregion Public Methods

        #region Private Properties

        private ISchedulerServiceCallback Callback { get; set; }

        #endregion Private Properties

        #region Protected Methods

        /// <summary>
        /// Close-then-recreate, the same recovery steps `Run` takes after an exception.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            CloseProxy();
            InitClient();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Makes at most two attempts. For example, if `Proxy.Ping` throws, the proxy is rebuilt
        /// and `Ping` is called again. That second call's result is returned, and an exception from
        /// it propagates to the caller. The lambda reads `Proxy` on each invocation, so the retry
        /// uses the new instance.
        /// </summary>
        private T Run<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception)
            {
                CloseProxy();
                InitClient();
                return action.Invoke();
            }
        }

        /// <summary>
        /// Same two-attempt pattern as `Run&lt;T&gt;`, for calls with no return value.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception)
            {
                CloseProxy();
                InitClient();
                action.Invoke();
            }
        }

        /// <summary>
        /// Replaces `Proxy` on each call, always passing the callback stored at construction.
        /// </summary>
        private void InitClient()
        {
            Proxy = SchedulerServiceUtility.CreateClientProxy(Callback);
        }

        #endregion Private Methods

        #region Implementation of ISchedulerServiceClient

        public void Show()
        {
            Run(() => Proxy.Show());
        }

        public SchedulerStatus GetStatus()
        {
            return Run(() => Proxy.GetStatus());
        }

        #endregion Implementation of ISchedulerServiceClient

        #region Implementation of ISchedulerService

        /// <summary>
        /// For the Task-returning methods, `Run` retries only exceptions thrown while obtaining the
        /// task; a fault carried inside the returned task reaches the awaiting caller without a
        /// retry.
        /// </summary>
        public System.Threading.Tasks.Task<bool> RefreshFileAsync(string fileName, string profileName)
        {
            return Run(() => Proxy.RefreshFileAsync(fileName, profileName));
        }

        public System.Threading.Tasks.Task<string> PingAsync(string message)
        {
            return Run(() => Proxy.PingAsync(message));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetJobsAsync()
        {
            return Run(() => Proxy.GetJobsAsync());
        }

        public System.Threading.Tasks.Task<bool> AddFileToJobAsync(string jobTitle, string fileName)
        {
            return Run(() => Proxy.AddFileToJobAsync(jobTitle, fileName));
        }

        public System.Threading.Tasks.Task<SchedulerStatus> GetStatusAsync()
        {
            return Run(() => Proxy.GetStatusAsync());
        }

        public System.Collections.Generic.List<string> GetJobTitles()
        {
            return Run(() => Proxy.GetJobTitles());
        }

        public bool AddFileToJob(string jobTitle, string fileName)
        {
            return Run(() => Proxy.AddFileToJob(jobTitle, fileName));
        }

        public System.Collections.Generic.List<string> GetProfileTitles()
        {
            return Run(() => Proxy.GetProfileTitles());
        }

        #endregion Implementation of ISchedulerService

    }
}
