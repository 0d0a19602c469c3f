/*
 * Supplies proxies from one user's Internet Settings, read under HKEY_USERS by SID. This reaches
 * that user's hive even when the process runs as another account, such as SYSTEM. ProxyServer is
 * the static entry only while ProxyEnable is nonzero, and AutoConfigURL is the PAC address. The
 * SID is resolved once, in the static constructor, and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.NetworkProxy.Utils;

namespace IXVEVO.NetworkProxy.Helper
{
    sealed class UserIEEnabledProxyHelper : AbsProxiesEnableHelper
    {
        private static readonly string _currentUserSid;

        static UserIEEnabledProxyHelper()
        {
            // Resolved once per process, so this class does not pick up a later change of
            // logged-in user.
            _currentUserSid = CurrentUserUtils.UserSid();
        }

        internal override string AutoConfigEndpoint =>
            RegistryUtils.ReadValue<string>(RegistryHive.Users,
                $@"{_currentUserSid}\Software\Microsoft\Windows\CurrentVersion\Internet Settings",
                "AutoConfigURL");

        public override ProxiesType ProxiesType => ProxiesType.UserIEEnabled;

        public UserIEEnabledProxyHelper(string endpoint) : base(endpoint)
        {
            StaticProxyInformation.ProxyType = "IE";
            DynamicProxyInformation.ProxyType = "IE";
        }

        protected override List<string> GetStaticProxies()
        {
            string staticProxy = String.Empty;
            try
            {
                // With ProxyEnable off, a configured ProxyServer is ignored and the static list
                // ends up empty.
                if (StaticProxyEnabled())
                {
                    staticProxy = RegistryUtils.ReadValue<string>(RegistryHive.Users,
                         $@"{_currentUserSid}\Software\Microsoft\Windows\CurrentVersion\Internet Settings",
                        "ProxyServer", String.Empty);
                }
            }
            catch (Exception) { }

            return new string[] { staticProxy }.ToList();
        }

        /// <summary>
        /// Returns false when the SID is empty. Otherwise a missing ProxyEnable defaults to 0, and
        /// Convert.ToBoolean treats any nonzero value, such as 1, as enabled.
        /// </summary>
        public static bool StaticProxyEnabled()
        {
            if (!String.IsNullOrEmpty(_currentUserSid))
            {
                var proxyEnable = RegistryUtils.ReadValue<int>(RegistryHive.Users,
                                    $@"{_currentUserSid}\Software\Microsoft\Windows\CurrentVersion\Internet Settings",
                                    "ProxyEnable", 0);

                return Convert.ToBoolean(proxyEnable);
            }

            return false;
        }
    }
}
