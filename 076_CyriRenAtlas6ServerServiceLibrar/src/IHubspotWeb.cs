namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    using System.Threading.Tasks;

    /// <summary>
    /// Calls on the HubSpot Web API; every uri is complete, the API key included.
    /// </summary>
    internal interface IHubspotWeb
    {
        Task<string> GetAsync(string uri, string table, int loopCount);

        Task<string> PostAsync(string uri, string data);

        Task<string> PutAsync(string uri, string data);

        Task<string> DeleteAsync(string uri);
    }
}
