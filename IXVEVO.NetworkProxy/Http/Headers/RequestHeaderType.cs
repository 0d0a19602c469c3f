using System.Collections.Generic;
using _NET = System.Net;

namespace IXVEVO.NetworkProxy.Http.Headers
{
    /// <summary>
    /// Header chosen from the HttpRequestHeader enum; one header name can carry several values.
    /// </summary>
    public sealed class RequestHeaderType
    {
        public _NET.HttpRequestHeader Name { get; set; }

        public IEnumerable<string> Values { get; set; }

        public RequestHeaderType() { }

        public RequestHeaderType(_NET.HttpRequestHeader name, IEnumerable<string> values)
        {
            Name = name;
            Values = values;
        }
    }
}
