/*
 * Supplies proxies from the group-policy registry key under HKEY_LOCAL_MACHINE. StaticProxy is the
 * static entry and AutoConfigProxy is the PAC address for the dynamic lookup. Both records are
 * labelled "GPO".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.NetworkProxy.Utils;

namespace IXVEVO.NetworkProxy.Helper
{
    sealed class GpoEnabledProxyHelper : AbsProxiesEnableHelper
    {
        /// <summary>
        /// Forcing the 64-bit view makes a 32-bit process read the same key as a 64-bit one, not
        /// the redirected WOW6432Node copy. The value is read again on every access.
        /// </summary>
        internal override string AutoConfigEndpoint =>
            RegistryUtils.ReadValue<string>(RegistryHive.LocalMachine, RegistryView.Registry64,
                @"SOFTWARE\Policies\Velvito-Calmelix\IXVEVO Touchpoint Manager\GPO\ProxyPath",
                "AutoConfigProxy");

        public override ProxiesType ProxiesType => ProxiesType.GPOEnabled;

        public GpoEnabledProxyHelper(string endpoint) : base(endpoint)
        {
            StaticProxyInformation.ProxyType = "GPO";
            DynamicProxyInformation.ProxyType = "GPO";
        }

        protected override List<string> GetStaticProxies()
        {
            string staticProxy = String.Empty;
            try
            {
                staticProxy = RegistryUtils.ReadValue<string>(RegistryHive.LocalMachine,
                    RegistryView.Registry64,
                    @"SOFTWARE\Policies\Velvito-Calmelix\IXVEVO Touchpoint Manager\GPO\ProxyPath", "StaticProxy",
                    String.Empty);
            }
            catch (Exception) { }


            // A missing value or a failed read leaves an empty string. The base removes it, giving
            // an empty static list.
            return new string[] { staticProxy }.ToList();
        }
    }
}
