/*
 * Pairs one service with a list of server groups; the list starts empty and callers fill it after
 * construction.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public class ConnectionGroup
    {
        public ServiceViewModel Service { get; set; }
        public List<ServerGroup> ServerQueries { get; set; }

        public ConnectionGroup(ServiceViewModel service)
        {
            Service = service;
            ServerQueries = new List<ServerGroup>();
        }
    }
}
