/*
 * Duplex client proxy for the scheduler service. The callback object given to the constructor
 * receives the calls the service makes back. Each member forwards its call through the channel, in
 * blocking and Task-returning forms. SchedulerServiceUtility.CreateClientProxy builds it over a
 * named pipe at a per-machine address.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.Contracts.Proxy
{
    public class SchedulerServiceClient : DuplexClientBase<ISchedulerServiceClient>, ISchedulerServiceClient
    {
        #region Constructors
        /// <summary>
        /// callbackInstance is typed as Object here; DuplexClientBase wraps it in an
        /// InstanceContext, and it must implement the contract's callback interface or channel
        /// creation fails.
        /// </summary>
        public SchedulerServiceClient(Object callbackInstance, Binding binding, EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress)
        {
        }

        #endregion

        public bool RefreshFile(string fileName, string profileName)
        {
            return Channel.RefreshFile(fileName, profileName);
        }

        public String Ping(String message)
        {
            return Channel.Ping(message);    
        }

        public void Show()
        {
            Channel.Show();
        }

        public SchedulerStatus GetStatus()
        {
            return Channel.GetStatus();
        }

        public List<String> GetJobTitles()
        {
            return Channel.GetJobTitles();
        }

        public bool AddFileToJob(String jobTitle, String fileName)
        {
            return Channel.AddFileToJob(jobTitle, fileName);
        }

        /// <summary>
        /// The Task-returning members hand back the channel's Task directly, so call failures
        /// usually surface when the Task is awaited rather than at the call itself.
        /// </summary>
        public Task<bool> RefreshFileAsync(string fileName, string profileName)
        {
            return Channel.RefreshFileAsync(fileName, profileName);
        }

        public Task<string> PingAsync(string message)
        {
            return Channel.PingAsync(message);
        }

        public Task<List<string>> GetJobsAsync()
        {
            return Channel.GetJobsAsync();
        }

        public Task<bool> AddFileToJobAsync(string jobTitle, string fileName)
        {
            return Channel.AddFileToJobAsync(jobTitle, fileName);
        }

        public Task<SchedulerStatus> GetStatusAsync()
        {
            return Channel.GetStatusAsync();
        }

        public List<string> GetProfileTitles()
        {
            return Channel.GetProfileTitles();
        }
    }

}
