using Microsoft.Win32;

namespace IXVEVO.NetworkProxy.Utils
{
    /// <summary>
    /// The feature switches of the authenticated proxies: DWORD values in the agent's key, where a
    /// missing value means off.
    /// </summary>
    public static class ApplicationUtils
    {
        private const string AgentKey = @"SOFTWARE\Velvito-Calmelix\IXVEVO Touchpoint Manager\Agent";

        public static bool IsUserAuthProxyEnabled() => IsSwitchOn("UserAuthProxyEnabled");

        public static bool IsComputerAuthProxyEnabled() => IsSwitchOn("ComputerAuthProxyEnabled");

        private static bool IsSwitchOn(string valueName) =>
            RegistryUtils.ReadValue<int>(RegistryHive.LocalMachine, AgentKey, valueName, 0) != 0;
    }
}
