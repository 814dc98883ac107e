// Stand-in for Simple.OData.Client's ODataBatch: collects client calls and runs them on ExecuteAsync.
// This stand-in runs them one after the other through the client (no multipart $batch request, so no
// all-or-nothing changeset): the first failing call stops the rest and its exception is thrown.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Simple.OData.Client
{
    public class ODataBatch
    {
        private readonly IODataClient _client;
        private readonly List<Func<IODataClient, Task>> _actions = new List<Func<IODataClient, Task>>();

        public ODataBatch(IODataClient client)
        {
            if (client == null) throw new ArgumentNullException("client");
            _client = client;
        }

        public static ODataBatch operator +(ODataBatch batch, Func<IODataClient, Task> action)
        {
            batch._actions.Add(action);
            return batch;
        }

        public async Task ExecuteAsync()
        {
            foreach (var action in _actions)
            {
                await action(_client).ConfigureAwait(false);
            }
        }
    }
}
