using System;
using System.Collections.Generic;

namespace IXVEVO.NetworkProxy.Helper
{
    /// <summary>
    /// The direct source: no proxy, so its one entry is the endpoint itself and the direct send
    /// runs once.
    /// </summary>
    sealed class DefaultWebClientHelper : AbsProxiesEnableHelper
    {
        internal override string AutoConfigEndpoint => String.Empty;

        public override ProxiesType ProxiesType => ProxiesType.DirectNoProxy;

        public DefaultWebClientHelper(string endpoint) : base(endpoint)
        {
        }

        public override List<string> GetProxies() => GetStaticProxies();

        protected override List<string> GetStaticProxies() => new List<string> { Endpoint };
    }
}
