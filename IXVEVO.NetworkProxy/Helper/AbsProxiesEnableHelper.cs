/*
 * Base class for the proxy-source helpers. It collects proxy endpoint strings from two places: a
 * static source that each subclass supplies, and a PAC lookup through Win32ProxyApiUtils that uses
 * the subclass's AutoConfigEndpoint together with Endpoint. GetProxies cleans both lists, stores
 * them on the static and dynamic ProxyInformation records, and returns them joined with static
 * entries first. A failed dynamic lookup is logged and treated as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.NetworkProxy.Utils;
using log4net;
using LoggingUtils = IXVEVO.NetworkProxy.Utils.LoggingUtils;

namespace IXVEVO.NetworkProxy.Helper
{
    abstract class AbsProxiesEnableHelper
    {
        private static readonly ILog Log = LogHelper.GetLogger(typeof(AbsProxiesEnableHelper));

        internal abstract string AutoConfigEndpoint { get; }

        public abstract ProxiesType ProxiesType { get; }

        public readonly string Endpoint = string.Empty;

        public virtual ProxyInformation StaticProxyInformation { get; protected set; }

        public virtual ProxyInformation DynamicProxyInformation { get; protected set; }

        /// <summary>
        /// Both records are built here, before any subclass constructor body runs, so subclasses
        /// can set ProxyType on them.
        /// </summary>
        public AbsProxiesEnableHelper(string endpoint)
        {
            Endpoint = endpoint;
            StaticProxyInformation = new ProxyInformation { MethodType = PolicyEnum.ProxyStatic };
            DynamicProxyInformation = new ProxyInformation { MethodType = PolicyEnum.ProxyDynamic };
        }

        public virtual List<string> GetProxies()
        {
            List<string> proxies = new List<string>();
            // The same cleaned list is stored on the record and appended to the result. An address
            // present in both the static and the dynamic list therefore appears twice.
            proxies.AddRange(StaticProxyInformation.ProxyEndpoints = RemovePredicateItems(GetStaticProxies()));
            proxies.AddRange(DynamicProxyInformation.ProxyEndpoints = RemovePredicateItems(GetDynamicProxies()));

            return proxies;
        }

        private List<string> GetDynamicProxies()
        {
            Log.Info("Getting Dynamic Proxies");

            try
            {
                var dynamicProxies = Win32ProxyApiUtils.GetProxyEndpointUsingPac(Endpoint, AutoConfigEndpoint);
                var dynamicProxiesString = string.Join(", ", dynamicProxies);

                Log.Info($"Number of Dynamic Proxies fetched:: { dynamicProxies.Count } ");
                Log.Info("Dynamic Proxies fetched:: " + LoggingUtils.SanitizeMessage(dynamicProxiesString) + " ");

                return dynamicProxies;
            }
            catch (Exception)
            {
                // Any exception ends here and yields an empty list, including one from the
                // registry read behind AutoConfigEndpoint, since that read happens inside the try.
                Log.Error("Failed to get Dynamic Proxies");
            }
            return new List<string>();
        }

        /// <summary>
        /// Null input becomes an empty list. Distinct keeps the first of each remaining value in
        /// order, so ["a", "", "a"] loses the empty string and then the repeat, giving ["a"].
        /// </summary>
        protected List<string> RemovePredicateItems(List<string> item)
        {
            if (item == null)
                item = new List<string>();

            item.Remove(null);
            item.Remove(string.Empty);
            item = item.Distinct().ToList();

            return item;
        }

        protected abstract List<String> GetStaticProxies();
    }
}
