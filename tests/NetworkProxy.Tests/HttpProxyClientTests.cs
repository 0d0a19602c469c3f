using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using IXVEVO.NetworkProxy;
using IXVEVO.NetworkProxy.Compression;
using IXVEVO.NetworkProxy.Http;
using IXVEVO.NetworkProxy.Http.Headers;
using IXVEVO.NetworkProxy.Http.Net;
using IXVEVO.NetworkProxy.Utils;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetworkProxy.Tests
{
    /// <summary>
    /// Settings go into Mono's registry (test.sh points MONO_REGISTRY_PATH at a temporary folder)
    /// and are cleared around each test.
    /// </summary>
    public class HttpProxyClientTests : IDisposable
    {
        internal const string GpoKey = @"SOFTWARE\Policies\Velvito-Calmelix\IXVEVO Touchpoint Manager\GPO\ProxyPath";
        internal const string AgentKey = @"SOFTWARE\Velvito-Calmelix\IXVEVO Touchpoint Manager\Agent";

        public HttpProxyClientTests() => ClearSettings();

        public void Dispose() => ClearSettings();

        internal static void ClearSettings()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                machine.DeleteSubKeyTree(@"SOFTWARE\Policies\Velvito-Calmelix", false);
                machine.DeleteSubKeyTree(@"SOFTWARE\Velvito-Calmelix", false);
            }
            var sid = CurrentUserUtils.UserSid();
            using (var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64))
            {
                if (sid != string.Empty)
                    users.DeleteSubKeyTree(sid, false);
            }
        }

        internal static void SetValue(RegistryHive hive, string keyPath, string name, object value)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = baseKey.CreateSubKey(keyPath))
                key.SetValue(name, value);
        }

        internal static HttpProxyClient Client(params ProxiesType[] order) =>
            new HttpProxyClient { ProxiesOrder = order, MinExponentialDelay = TimeSpan.Zero, MaxExponentialDelay = TimeSpan.Zero };

        /// <summary>
        /// A target that Uri does not call loopback, so proxies are not bypassed for it; the proxies
        /// answer for it, and Mono refuses a direct send to it before any traffic.
        /// </summary>
        internal const string Target = "http://0.0.0.0/page";

        internal static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        [Fact]
        public void EveryVerbSyncAndAsyncReachesTheServerWithItsHeaders()
        {
            using (var server = new LoopbackHttpServer("server"))
            {
                var client = new HttpProxyClient(new[]
                {
                    new RequestHeaderType(HttpRequestHeader.UserAgent, new[] { "probe/1.0" }),
                    new RequestHeaderType(HttpRequestHeader.Accept, new[] { "text/plain" }),
                    new RequestHeaderType(HttpRequestHeader.ContentType, new[] { "application/json" })
                }) { ProxiesOrder = new[] { ProxiesType.DirectNoProxy } };
                var url = $"http://127.0.0.1:{server.Port}/verb";
                var content = new StringContent("payload");
                var calls = new Func<HttpResponseMessage>[]
                {
                    () => client.Get(url), () => client.GetAsync(url).Result,
                    () => client.Post(url, content), () => client.PostAsync(url, content).Result,
                    () => client.Put(url, content), () => client.PutAsync(url, content).Result,
                    () => client.Delete(url), () => client.DeleteAsync(url).Result,
                    () => client.Head(url), () => client.HeadAsync(url).Result,
                    () => client.Options(url), () => client.OptionsAsync(url).Result,
                    () => client.Trace(url), () => client.TraceAsync(url).Result,
                };

                Assert.All(calls, call => Assert.Equal(HttpStatusCode.OK, call().StatusCode));
                Assert.Equal(new[] { "GET", "POST", "PUT", "DELETE", "HEAD", "OPTIONS", "TRACE" }.SelectMany(verb => new[] { verb, verb }),
                    server.Requests.Select(request => request.Line.Split(' ')[0]));
                Assert.All(server.Requests, request => Assert.Equal("probe/1.0", request.Headers["User-Agent"]));
                Assert.All(server.Requests, request => Assert.Equal("text/plain", request.Headers["Accept"]));
                Assert.Equal("payload", server.Requests.ElementAt(3).Body);
                Assert.Equal("application/json", server.Requests.ElementAt(3).Headers["Content-Type"]);
            }
        }

        [Fact]
        public void RawHeadersReachTheServerUnderTheirOwnNames()
        {
            using (var server = new LoopbackHttpServer("server"))
            {
                var client = new HttpProxyClient(new[] { new RawRequestHeaderType("X-Request-Id", new[] { "42" }) }) { ProxiesOrder = new[] { ProxiesType.DirectNoProxy } };

                client.Get($"http://127.0.0.1:{server.Port}/raw");

                Assert.Equal("42", server.Requests.Single().Headers["X-Request-Id"]);
                Assert.Equal(new[] { "42" }, client.GetAllRequestHeaders()["X-Request-Id"]);
            }
        }

        [Fact]
        public void HeaderListsBuildTheirNamesAndRejectMissingValues()
        {
            Assert.Equal(new[] { "application/json" }, new HttpProxyClient((IEnumerable<RequestHeaderType>)null).GetAllRequestHeaders()["Content-Type"]);
            Assert.Empty(new HttpProxyClient().GetAllRequestHeaders());
            Assert.Empty(new HttpProxyClient((IEnumerable<RawRequestHeaderType>)null).GetAllRequestHeaders());
            var typed = new HttpProxyClient(new[]
            {
                new RequestHeaderType(HttpRequestHeader.ContentType, new[] { "text/xml" }),
                new RequestHeaderType(HttpRequestHeader.CacheControl, new[] { "no-cache" }),
                null
            }).GetAllRequestHeaders();
            Assert.Equal(new[] { "Content-Type", "Cache-Control" }, typed.Keys);

            Assert.Throws<ArgumentNullException>(() => new HttpProxyClient(new[] { new RequestHeaderType(HttpRequestHeader.Accept, null) }));
            Assert.Throws<ArgumentNullException>(() => new HttpProxyClient(new[] { new RawRequestHeaderType("X-Empty", null) }));
        }

        [Fact]
        public void DirectSendGoesStraightToTheEndpoint()
        {
            using (var proxy = new LoopbackHttpServer("proxy"))
            using (var server = new LoopbackHttpServer("server"))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", proxy.HostPort);

                var response = Client(ProxiesType.DirectNoProxy).Get($"http://127.0.0.1:{server.Port}/direct");

                Assert.Equal("server GET /direct HTTP/1.1", Body(response));
                Assert.Empty(proxy.Requests);
            }
        }

        [Theory]
        [InlineData(GpoKey, ProxiesType.GPOEnabled)]
        [InlineData(AgentKey, ProxiesType.DaasEnabled)]
        public void StaticProxyFromItsKeyCarriesTheRequest(string keyPath, ProxiesType proxiesType)
        {
            using (var proxy = new LoopbackHttpServer("proxy"))
            {
                SetValue(RegistryHive.LocalMachine, keyPath, "StaticProxy", proxy.HostPort);

                var response = Client(proxiesType).Get(Target);

                Assert.Equal($"proxy GET {Target} HTTP/1.1", Body(response));
            }
        }

        [Fact]
        public void ProxyTypesAreTriedInPriorityOrderWithDirectLast()
        {
            using (var gpoProxy = new LoopbackHttpServer("gpo", 407))
            using (var agentProxy = new LoopbackHttpServer("agent"))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "StaticProxy", agentProxy.HostPort);

                // DirectNoProxy moves to the end, and its former last entry takes its place.
                var response = Client(ProxiesType.DirectNoProxy, ProxiesType.DaasEnabled, ProxiesType.GPOEnabled, ProxiesType.GPOEnabled).Get(Target);

                Assert.StartsWith("agent ", Body(response));
                Assert.Single(gpoProxy.Requests);
            }
        }

        [Fact]
        public void AllCollapsesTheOrderToGpoThenAgent()
        {
            using (var gpoProxy = new LoopbackHttpServer("gpo"))
            using (var agentProxy = new LoopbackHttpServer("agent"))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "StaticProxy", agentProxy.HostPort);

                var response = Client(ProxiesType.DaasEnabled, ProxiesType.All).Get(Target);

                Assert.StartsWith("gpo ", Body(response));
                Assert.Empty(agentProxy.Requests);
            }
        }

        [Fact]
        public void AcceptableStatusCodesDecideWhichAnswerIsTaken()
        {
            using (var gpoProxy = new LoopbackHttpServer("gpo", 202))
            using (var agentProxy = new LoopbackHttpServer("agent"))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "StaticProxy", agentProxy.HostPort);
                var client = Client(ProxiesType.GPOEnabled, ProxiesType.DaasEnabled);

                var accepted = client.ExecuteHttpRequestAsync(Target, HttpMethod.Get, null, new HashSet<HttpStatusCode> { HttpStatusCode.OK }).Result;

                Assert.StartsWith("agent ", Body(accepted));
                Assert.Single(gpoProxy.Requests);
                Assert.StartsWith("gpo ", Body(client.Get(Target)));
            }
        }

        [Fact]
        public void RetryRoundsRepeatUntilAnAnswerIsAccepted()
        {
            using (var server = new LoopbackHttpServer("server", 503, 200))
            {
                var client = Client(ProxiesType.DirectNoProxy);
                client.RequestRetires = 2;

                var response = client.ExecuteHttpRequestAsync($"http://127.0.0.1:{server.Port}/", HttpMethod.Get, null, new HashSet<HttpStatusCode> { HttpStatusCode.OK }).Result;

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void OneFailureIsRethrownAsItIsAndSeveralAreAggregated()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var client = Client(ProxiesType.DirectNoProxy);

            Assert.IsType<HttpRequestException>(Record.Exception(() => client.Get(closedUrl)));

            client = Client(ProxiesType.DirectNoProxy);
            client.RequestRetires = 2;
            var aggregate = Assert.IsType<AggregateException>(Record.Exception(() => client.Get(closedUrl)));
            Assert.Equal(2, aggregate.InnerExceptions.Count);
        }

        private sealed class DelayProbe : HttpProxyClient
        {
            public int[] Delays(int count) => Enumerable.Range(0, count).Select(GetExponentialDuration).ToArray();
        }

        [Fact]
        public void DelaysGrowFromTheMinimumTowardsTheMaximum()
        {
            var probe = new DelayProbe { RequestRetires = 5, MinExponentialDelay = TimeSpan.FromSeconds(60), MaxExponentialDelay = TimeSpan.FromSeconds(180) };
            Assert.Equal(new[] { 0, 60000, 120000, 150000, 180000, 0 }, probe.Delays(6));

            var inverted = new DelayProbe { RequestRetires = 3, MinExponentialDelay = TimeSpan.FromSeconds(20), MaxExponentialDelay = TimeSpan.FromSeconds(10) };
            Assert.Equal(new[] { 0, 20000, 20000 }, inverted.Delays(3));
        }

        [Fact]
        public void ComputerAuthModeSendsAsRootOnlyWhenSwitchedOn()
        {
            using (var gpoProxy = new LoopbackHttpServer("gpo", 407, 200))
            using (var agentProxy = new LoopbackHttpServer("agent"))
            {
                SetValue(RegistryHive.LocalMachine, GpoKey, "StaticProxy", gpoProxy.HostPort);
                SetValue(RegistryHive.LocalMachine, AgentKey, "StaticProxy", agentProxy.HostPort);
                Assert.StartsWith("agent ", Body(Client(ProxiesType.GPOEnabled, ProxiesType.DaasEnabled).Get(Target)));
                Assert.Single(gpoProxy.Requests);

                SetValue(RegistryHive.LocalMachine, AgentKey, "ComputerAuthProxyEnabled", 1);
                var response = Client(ProxiesType.GPOEnabled, ProxiesType.DaasEnabled).Get(Target);

                Assert.StartsWith("gpo ", Body(response));
                Assert.Equal(2, gpoProxy.Requests.Count);
                Assert.Equal("root", gpoProxy.Requests.Last().UserName);
            }
        }

        [Fact]
        public void HelpersCompressProxyAndPrependTheScheme()
        {
            var text = Encoding.UTF8.GetBytes("compress me, compress me");
            using (var compressed = GZip.Compress(new MemoryStream(text)))
            using (var unzip = new System.IO.Compression.GZipStream(new MemoryStream(compressed.ToArray()), System.IO.Compression.CompressionMode.Decompress))
            using (var plain = new MemoryStream())
            {
                unzip.CopyTo(plain);
                Assert.Equal(text, plain.ToArray());
            }

            var proxy = new UwpWebProxy("http://127.0.0.1:3128", false);
            Assert.Equal(new Uri("http://127.0.0.1:3128"), proxy.GetProxy(new Uri("http://anywhere.example/")));
            Assert.False(proxy.IsBypassed(new Uri("http://localhost/")));
            var bypassingLocal = new UwpWebProxy("http://127.0.0.1:3128", true);
            Assert.True(bypassingLocal.IsBypassed(new Uri("http://localhost/")));
            Assert.False(bypassingLocal.IsBypassed(new Uri("http://anywhere.example/")));

            var client = new HttpProxyClient();
            Assert.Equal("http://127.0.0.1:3128", client.PrependHttpToUriIfNeeded("127.0.0.1:3128"));
            Assert.Equal("HTTPS://proxy:443", client.PrependHttpToUriIfNeeded("HTTPS://proxy:443"));
        }
    }
}
