// ProxyGet <url> [ProxiesType ...]: sends a GET through the proxies that HttpProxyClient finds,
// in the given order, and prints the answer. log4net writes each attempt to the console.
using System;
using System.Linq;
using IXVEVO.NetworkProxy;
using IXVEVO.NetworkProxy.Http;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: ProxyGet <url> [DirectNoProxy|GPOEnabled|UserIEEnabled|DaasEnabled|All ...]");
    return 2;
}

log4net.Config.BasicConfigurator.Configure();

var client = new HttpProxyClient();
if (args.Length > 1)
{
    client.ProxiesOrder = args.Skip(1).Select(type => (ProxiesType)Enum.Parse(typeof(ProxiesType), type)).ToList();
}

using (var response = client.Get(args[0]))
{
    Console.WriteLine($"Status: {(int)response.StatusCode} {response.StatusCode}");
    Console.WriteLine(response.Content.ReadAsStringAsync().Result);
}
return 0;
