/*
 * Thin HTTP client whose verb methods log the requested URL and pass the call to
 * ExecuteHttpRequest or ExecuteHttpRequestAsync on AbsNetworkClientProxy with the matching
 * HttpMethod. Sending, proxy choice and header attachment happen in that base class. Extra headers
 * are fixed at construction, as either typed or raw header entries. Put, Post, Get, Delete, Head,
 * Options and Trace each come in a blocking and an awaitable form that share the same base path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.NetworkProxy.Http.Headers;
using log4net;

namespace IXVEVO.NetworkProxy.Http
{
    public class HttpProxyClient : AbsNetworkClientProxy
    {
        private static readonly ILog Log = LogHelper.GetLogger(typeof(HttpProxyClient));

        /// <summary>
        /// Starts with an empty typed header list, so requests carry no extra headers.
        /// </summary>
        public HttpProxyClient()
            : this(new List<RequestHeaderType>())
        {
        }

        /// <summary>
        /// The typed and raw overloads both take reference types, so a bare null argument is
        /// ambiguous and does not compile. Cast it to pick one.
        /// </summary>
        public HttpProxyClient(IEnumerable<RequestHeaderType> requestedHeaders)
            : base(requestedHeaders)
        {
        }

        public HttpProxyClient(IEnumerable<RawRequestHeaderType> requestedHeaders)
            : base(requestedHeaders)
        {
        }

        /// <summary>
        /// requestContent has no default for Put and Post, but a null passed here reaches the base
        /// unchanged.
        /// </summary>
        public HttpResponseMessage Put(String endpointUrl, HttpContent requestContent)
        {
            // The URL is logged as given, including any query string.
            Log.Info("Put endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Put, requestContent);
        }

        public async Task<HttpResponseMessage> PutAsync(String endpointUrl, HttpContent requestContent)
        {
            Log.Info("Put endpointUrl requested :: " + endpointUrl);

            // The log line is written synchronously before the request starts. A failure in the
            // base surfaces when the returned task is awaited.
            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Put, requestContent);
        }

        public HttpResponseMessage Post(String endpointUrl, HttpContent requestContent)
        {
            Log.Info("Post endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Post, requestContent);
        }

        public async Task<HttpResponseMessage> PostAsync(String endpointUrl, HttpContent requestContent)
        {
            Log.Info("Post endpointUrl requested :: " + endpointUrl);

            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Post, requestContent);
        }

        /// <summary>
        /// Content defaults to null, so a plain Get sends no body. Delete, Head, Options and Trace
        /// use the same default.
        /// </summary>
        public HttpResponseMessage Get(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Get endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Get, requestContent);
        }

        public async Task<HttpResponseMessage> GetAsync(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Get endpointUrl requested :: " + endpointUrl);

            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Get, requestContent);
        }

        public HttpResponseMessage Delete(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Delete endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Delete, requestContent);
        }

        public async Task<HttpResponseMessage> DeleteAsync(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Delete endpointUrl requested :: " + endpointUrl);

            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Delete, requestContent);
        }

        /// <summary>
        /// HEAD responses carry headers only, so callers read the status and headers rather than
        /// the content.
        /// </summary>
        public HttpResponseMessage Head(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Head endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Head, requestContent);
        }

        public async Task<HttpResponseMessage> HeadAsync(String endpointUrl,
            HttpContent requestContent = null)
        {
            Log.Info("Head endpointUrl requested :: " + endpointUrl);

            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Head, requestContent);
        }

        public HttpResponseMessage Options(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Options endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Options, requestContent);
        }

        public async Task<HttpResponseMessage> OptionsAsync(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Options endpointUrl requested :: " + endpointUrl);

            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Options, requestContent);
        }

        public HttpResponseMessage Trace(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Trace endpointUrl requested :: " + endpointUrl);

            return ExecuteHttpRequest(endpointUrl, HttpMethod.Trace, requestContent);
        }

        public async Task<HttpResponseMessage> TraceAsync(String endpointUrl, HttpContent requestContent = null)
        {
            Log.Info("Trace endpointUrl requested :: " + endpointUrl);

            return await ExecuteHttpRequestAsync(endpointUrl, HttpMethod.Trace, requestContent);
        }

        /// <summary>
        /// Returns the base RequestHeaders as it is. A null value is logged and returned as null,
        /// not replaced by an empty dictionary, so callers must check for null.
        /// </summary>
        public Dictionary<String, IEnumerable<String>> GetAllRequestHeaders()
        {
            var headers = RequestHeaders;
            if (headers == null)
            {
                Log.Info("No headers attached to the request payload");
            }
            return headers;
        }

    }
}
