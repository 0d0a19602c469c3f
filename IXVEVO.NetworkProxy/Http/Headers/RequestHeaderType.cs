/*
 * A header named by the HttpRequestHeader enum, with its values. Lists of these go to
 * HttpProxyClient's typed-header constructor, and the parameterless client passes an empty one.
 */
using System.Collections.Generic;
using System.Net;

namespace IXVEVO.NetworkProxy.Http.Headers
{
    public sealed class RequestHeaderType
    {
        public HttpRequestHeader Name { get; set; }

        public IEnumerable<string> Values { get; set; }

        public RequestHeaderType() { }

        public RequestHeaderType(HttpRequestHeader name, IEnumerable<string> values)
        {
            Name = name;
            Values = values;
        }
    }
}
