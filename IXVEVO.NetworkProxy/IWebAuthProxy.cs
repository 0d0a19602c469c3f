/*
 * Identity services that WebProxyRequestHelper needs: the process identity, to test for SYSTEM,
 * and the active session's user token for impersonation. A false return from GetWtsQueryToken
 * makes that helper throw.
 */
using System.Security.Principal;

namespace IXVEVO.NetworkProxy
{
    public interface IWebAuthProxy
    {
        bool UserAuthProxiesEnabled { get; set; }

        bool ComputerAuthProxiesEnabled { get; set; }

        uint ActiveSessionId { get; }

        WindowsIdentity CurrentWindowsIdentity { get; }

        bool GetWtsQueryToken(out uint activeSessionId, out Utils.SafeTokenHandle safeToken);
    }
}
