/*
 * Defines a duplex WCF contract for a scheduler: calls go through ISchedulerService and the
 * service answers through the one-way ISchedulerServiceCallback. ISchedulerServiceClient adds
 * Task-based variants for callers. SessionMode.Required and the callback together need a binding
 * that supports both sessions and duplex messaging.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// No contract attribute, so WCF does not expose CloseProxy.
    /// </summary>
    public interface IResilientProxy
    {
        void CloseProxy();
    }

    [ServiceContract(Name = "ISchedulerService", SessionMode = SessionMode.Required,
        CallbackContract = typeof(ISchedulerServiceCallback))]
    public interface ISchedulerService
    {
        [OperationContract]
        bool RefreshFile(string fileName, string profileName);

        [OperationContract]
        string Ping(string message);

        [OperationContract()]
        void Show();

        [OperationContract()]
        SchedulerStatus GetStatus();

        [OperationContract()]
        List<string> GetJobTitles();

        [OperationContract]
        bool AddFileToJob(string jobTitle, string fileName);

        [OperationContract()]
        List<string> GetProfileTitles();
    }

    [ServiceContract]
    public interface ISchedulerServiceCallback
    {
        /// <summary>
        /// The service sends this without waiting for a reply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RefreshFileCompleted(string fileName, bool hasError);
    }

    /// <summary>
    /// Reuses the service contract's Name and settings so both describe one contract.
    /// </summary>
    [ServiceContract(Name = "ISchedulerService", SessionMode = SessionMode.Required,
        CallbackContract = typeof(ISchedulerServiceCallback))]
    public interface ISchedulerServiceClient : ISchedulerService
    {
        [OperationContract]
        Task<bool> RefreshFileAsync(string fileName, string profileName);

        [OperationContract]
        Task<string> PingAsync(string message);

        /// <summary>
        /// Name maps this onto GetJobTitles; WCF would otherwise derive GetJobs.
        /// </summary>
        [OperationContract(Name = "GetJobTitles")]
        Task<List<string>> GetJobsAsync();

        [OperationContract]
        Task<bool> AddFileToJobAsync(string jobTitle, string fileName);

        [OperationContract]
        Task<SchedulerStatus> GetStatusAsync();
    }
}
