/*
 * IWebProxy that routes every destination through one fixed proxy URI. It skips only loopback
 * hosts, and only when the bypass flag is set.
 */
using System;
using System.Net;

namespace IXVEVO.NetworkProxy.Http.Net
{
    public class UwpWebProxy : IWebProxy
    {
        private readonly Uri _endpointUri;
        private readonly bool _bypassProxyOnLocal;

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// The string overload parses with new Uri, which throws UriFormatException for a string
        /// that is not an absolute URI.
        /// </summary>
        public UwpWebProxy(string endpointUrl, bool bypassProxyOnLocal) :
            this(new Uri(endpointUrl), bypassProxyOnLocal) { }

        public UwpWebProxy(Uri endpointUri, bool bypassProxyOnLocal)
        {
            _endpointUri = endpointUri;
            _bypassProxyOnLocal = bypassProxyOnLocal;
        }

        /// <summary>
        /// The destination is ignored, so every request goes to the same proxy.
        /// </summary>
        public Uri GetProxy(Uri destination) => _endpointUri;

        /// <summary>
        /// When the flag is true, local (loopback) addresses are bypassed; others use the proxy.
        /// </summary>
        public bool IsBypassed(Uri host) => _bypassProxyOnLocal && host.IsLoopback;
    }
}
