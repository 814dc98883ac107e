/*
 * Carries the queries to verify and the caller's callbacks into
 * VerifyConnectionViewModel.VerifyConnections. Both constructors install a no-op verified
 * callback, so that callback is never null unless replaced with null. The other callbacks stay
 * null until set. The On… and AlwaysShowDialog methods return the same instance, so calls chain,
 * and a later call overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class VerifyConnectionParameter
    {
        public IEnumerable<IReplaceQueryConnections> ConnectionItems { get; }

        public VerifyConnectionParameter(IEnumerable<IReplaceQueryConnections> connectionItems)
        {
            ConnectionItems = connectionItems;
            OnConnectionsVerified(verified => { });
        }

        public VerifyConnectionParameter(IEnumerable<IQuery> queryItems)
        {
            // Filtering and wrapping are deferred LINQ. Nulls are dropped and new
            // ReplaceQueryConnections wrappers are built each time ConnectionItems is enumerated.
            ConnectionItems = queryItems.Where(query => query != null).Select(
                item => new ReplaceQueryConnections(item, null));
            OnConnectionsVerified(verified => { });
        }

        public Boolean IsAlwaysShowDialog { get; private set; }
        public Action<Boolean> ConnectionsVerifiedCallback { get; private set; }
        public Action<IList<ReplaceConnectionParameter>> ConnectionsReplacedCallback { get; private set;}
        public Action<VerifyConnectionViewModel> FixConnectionCallback { get; private set; }

        public VerifyConnectionParameter OnConnectionsVerified(Action<Boolean> onVerified)
        {
            ConnectionsVerifiedCallback = onVerified;
            return this;
        }

        public VerifyConnectionParameter OnConnectionsReplaced(Action<IList<ReplaceConnectionParameter>> onReplaced)
        {
            ConnectionsReplacedCallback = onReplaced;
            return this;
        }

        public VerifyConnectionParameter OnNeedToFixConnection(Action<VerifyConnectionViewModel> fixCallback)
        {
            FixConnectionCallback = fixCallback;
            return this;
        }

        public VerifyConnectionParameter AlwaysShowDialog(Boolean value)
        {
            IsAlwaysShowDialog = value;
            return this;
        }
    }
}
