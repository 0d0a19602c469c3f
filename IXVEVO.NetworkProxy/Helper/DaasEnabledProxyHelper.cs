/*
 * Supplies proxies from machine-wide agent settings in HKEY_LOCAL_MACHINE. The StaticProxy value
 * becomes the single static entry, and AutoConfigProxyUrl is the PAC address for the base class's
 * dynamic lookup. Both records are labelled "IE".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.NetworkProxy.Utils;

namespace IXVEVO.NetworkProxy.Helper
{
    sealed class DaasEnabledProxyHelper : AbsProxiesEnableHelper
    {
        /// <summary>
        /// Read from the registry on every access. The base calls it inside its try, so a failing
        /// read leaves the dynamic list empty.
        /// </summary>
        internal override string AutoConfigEndpoint =>
            RegistryUtils.ReadValue<string>(RegistryHive.LocalMachine,
                @"SOFTWARE\Velvito-Calmelix\IXVEVO Touchpoint Manager\Agent",
                "AutoConfigProxyUrl");

        public override ProxiesType ProxiesType => ProxiesType.DaasEnabled;

        public DaasEnabledProxyHelper(string endpoint) : base(endpoint)
        {
            StaticProxyInformation.ProxyType = "IE";
            DynamicProxyInformation.ProxyType = "IE";
        }

        protected override List<string> GetStaticProxies()
        {
            string staticProxy = String.Empty;
            try
            {
                staticProxy = RegistryUtils.ReadValue<string>(RegistryHive.LocalMachine,
                    @"SOFTWARE\Velvito-Calmelix\IXVEVO Touchpoint Manager\Agent", "StaticProxy", String.Empty);
            }
            catch (Exception) { }

            // If the read fails, the empty string is kept, and RemovePredicateItems then drops it.
            // A missing value therefore gives no static proxy.
            return new string[] { staticProxy }.ToList();
        }
    }
}
