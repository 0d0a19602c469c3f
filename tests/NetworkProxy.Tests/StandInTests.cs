/*
 * Drives the proxy client through loopback servers configured by registry values. Each test writes
 * proxy settings under the GPO, agent or session-user keys, builds a client for the proxy types
 * under test, and checks from the response body which server answered. Servers scripted with 407
 * are expected to be passed over for the next candidate. The Sequence stamps on their recorded
 * requests prove the order in which candidates were tried. Settings are cleared on construction
 * and on disposal, and a temporary file carries the PAC scripts.
 */
using System.IO;
using System.Linq;
using System.Security.Principal;
using IXVEVO.NetworkProxy;
using IXVEVO.NetworkProxy.Utils;
using Microsoft.Win32;
using Xunit;
using static NetworkProxy.Tests.HttpProxyClientTests;

namespace NetworkProxy.Tests
{
    /// <summary>
    /// The jobs that need the Windows stand-in under stubs/win32: the session user's browser
    /// proxy, PAC scripts and user impersonation.
    /// </summary>
    public class StandInTests : System.IDisposable
    {
        /// <summary>
        /// Per-user Internet Settings key in the Users hive, found through the current user's SID;
        /// ProxyServer and ProxyEnable are written here.
        /// </summary>
        private static readonly string InternetSettings = $@"{CurrentUserUtils.UserSid()}\Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        private readonly string _pacFile = Path.GetTempFileName();

        /// <summary>
        /// xUnit builds one instance per test, so each test starts with no settings left over from
        /// another.
        /// </summary>
        public StandInTests() => ClearSettings();

        public void Dispose()
        {
            ClearSettings();
            File.Delete(_pacFile);
        }

        [Fact]
        public void UserBrowserProxyIsUsedOnlyWhenEnabled()
        {
            using (var userProxy = new LoopbackHttpServer("user"))
            using (var agentProxy = new LoopbackHttpServer("agent"))
            {
                SetValue(RegistryHive.Users, InternetSettings, "ProxyServer", userProxy.HostPort);
                SetValue(RegistryHive.Users, InternetSettings, "ProxyEnable", 1);
                SetValue(RegistryHive.LocalMachine, AgentKey, "StaticProxy", agentProxy.HostPort);

                Assert.Equal($"user GET {Target} HTTP/1.1", Body(Client(ProxiesType.UserIEEnabled, ProxiesType.DaasEnabled).Get(Target)));

                // With ProxyEnable at 0 the user proxy is skipped and the agent proxy answers, so
                // the user server still holds only its first request.
                SetValue(RegistryHive.Users, InternetSettings, "ProxyEnable", 0);
                Assert.StartsWith("agent ", Body(Client(ProxiesType.UserIEEnabled, ProxiesType.DaasEnabled).Get(Target)));
                Assert.Single(userProxy.Requests);
            }
        }

        [Fact]
        public void PacProxiesAreTriedInOrderAfterTheStaticOne()
        {
            using (var staticProxy = new LoopbackHttpServer("static", 407))
            using (var firstPacProxy = new LoopbackHttpServer("pac1", 407))
            using (var secondPacProxy = new LoopbackHttpServer("pac2"))
            {
                // The script lists two proxies before DIRECT; the first answers 407 and the second
                // answers 200.
                File.WriteAllText(_pacFile, $"function FindProxyForURL(url, host) {{ return \"PROXY {firstPacProxy.HostPort}; PROXY {secondPacProxy.HostPort}; DIRECT\"; }}");
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", staticProxy.HostPort);
                // AutoConfigProxy takes the file URI of the temporary script.
                SetValue(RegistryHive.LocalMachine, GpoKey, "AutoConfigProxy", new System.Uri(_pacFile).AbsoluteUri);

                var response = Client(ProxiesType.GPOEnabled).Get(Target);

                Assert.Equal($"pac2 GET {Target} HTTP/1.1", Body(response));
                // The static proxy, which also answers 407, is tried once and before the PAC list.
                Assert.True(staticProxy.Requests.Single().Sequence < firstPacProxy.Requests.Single().Sequence);
            }
        }

        [Fact]
        public void PacScriptWithoutProxiesOrUnreadableGivesNone()
        {
            File.WriteAllText(_pacFile, "function FindProxyForURL(url, host) { return \"DIRECT\"; }");
            // A script that yields only DIRECT gives no endpoints, and so does a null script URL,
            // while a script URL that cannot be read throws.
            Assert.Empty(Win32ProxyApiUtils.GetProxyEndpointUsingPac(Target, new System.Uri(_pacFile).AbsoluteUri));
            Assert.Empty(Win32ProxyApiUtils.GetProxyEndpointUsingPac(Target, null));
            Assert.Throws<System.ComponentModel.Win32Exception>(() => Win32ProxyApiUtils.GetProxyEndpointUsingPac(Target, "file:///no/such.pac"));
        }

        [Fact]
        public void AllFindsGpoAgentAndUserProxiesInThatOrder()
        {
            using (var gpoProxy = new LoopbackHttpServer("gpo", 407))
            using (var agentProxy = new LoopbackHttpServer("agent", 407))
            using (var userProxy = new LoopbackHttpServer("user"))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "StaticProxy", agentProxy.HostPort);
                SetValue(RegistryHive.Users, InternetSettings, "ProxyServer", userProxy.HostPort);
                SetValue(RegistryHive.Users, InternetSettings, "ProxyEnable", 1);

                var response = Client(ProxiesType.All).Get(Target);

                Assert.StartsWith("user ", Body(response));
                // The GPO and agent proxies both refuse with 407, in that order, before the user
                // proxy answers.
                Assert.True(gpoProxy.Requests.Single().Sequence < agentProxy.Requests.Single().Sequence);
            }
        }

        [Fact]
        public void UserAuthModeSendsWhileImpersonatingTheSessionUser()
        {
            // Scripted as 407 then 200, so the client must repeat the request to succeed.
            using (var gpoProxy = new LoopbackHttpServer("gpo", 407, 200))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "UserAuthProxyEnabled", 1);

                var response = Client(ProxiesType.GPOEnabled).Get(Target);

                Assert.StartsWith("gpo ", Body(response));
                // With UserAuthProxyEnabled set, the first request goes out as the service account
                // and the retry after 407 goes out as the session user.
                Assert.Equal(new[] { "root", "nobody" }, gpoProxy.Requests.Select(request => request.UserName));
            }
        }

        [Fact]
        public void UserAuthModeSendsAsTheUserInUserSpace()
        {
            using (var gpoProxy = new LoopbackHttpServer("gpo", 407, 200))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "UserAuthProxyEnabled", 1);
                // Token of the active session's user, disposed by the using below.
                CurrentUserUtils.WTSQueryUserToken(CurrentUserUtils.GetActiveSessionId(), out var token);

                // The whole request runs as the session user, as a process of that user would.
                System.Net.Http.HttpResponseMessage response;
                using (token)
                using (var user = new WindowsIdentity(token.DangerousGetHandle()))
                using (user.Impersonate())
                    response = Client(ProxiesType.GPOEnabled).Get(Target);

                Assert.StartsWith("gpo ", Body(response));
                // Since the code already runs as the session user, both the first request and the
                // retry carry that user's name.
                Assert.Equal(new[] { "nobody", "nobody" }, gpoProxy.Requests.Select(request => request.UserName));
            }
        }
    }
}
