/*
 * Combines the GPO, DaaS and user IE helpers, returning each one's proxies in that order. Its
 * GetProxies replaces the base version, so its own static and PAC lookups are not run. After a
 * call, both ProxyInformation properties are null, while the per-source records remain on the
 * child helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.NetworkProxy.Helper
{
    sealed class EnabledAllProxyHelper : AbsProxiesEnableHelper
    {
        private IList<AbsProxiesEnableHelper> _proxiesHelper;

        override internal string AutoConfigEndpoint => String.Empty;

        public override ProxiesType ProxiesType => ProxiesType.All;

        public EnabledAllProxyHelper(string endpoint) : base(endpoint)
        {
            // The order of this list fixes the order of the combined result.
            _proxiesHelper = new List<AbsProxiesEnableHelper>();
            _proxiesHelper.Add(new GpoEnabledProxyHelper(endpoint));
            _proxiesHelper.Add(new DaasEnabledProxyHelper(endpoint));
            _proxiesHelper.Add(new UserIEEnabledProxyHelper(endpoint));
        }

        public override List<string> GetProxies()
        {
            List<String> proxies = new List<string>();
            foreach (var proxiesHelper in _proxiesHelper)
            {
                // Each child's output is cleaned again, which removes repeats within one child but
                // not across children. A proxy set in both GPO and IE settings appears twice.
                proxies.AddRange(EnumerateProxiesByType(proxiesHelper));
            }
            StaticProxyInformation = null;
            DynamicProxyInformation = null;

            return proxies;
        }

        protected override List<String> GetStaticProxies()
        {
            return new List<String>();
        }

        private List<string> EnumerateProxiesByType(AbsProxiesEnableHelper proxiesHelper)
        {
            return RemovePredicateItems(proxiesHelper.GetProxies());
        }
    }
}
