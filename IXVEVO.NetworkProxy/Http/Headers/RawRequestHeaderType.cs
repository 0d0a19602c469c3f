/*
 * A header named by a plain string, with its values. Lists of these go to HttpProxyClient's
 * raw-header constructor.
 */
using System.Collections.Generic;

namespace IXVEVO.NetworkProxy.Http.Headers
{
    public sealed class RawRequestHeaderType
    {
        public string Name { get; set; }

        public IEnumerable<string> Values { get; set; }

        public RawRequestHeaderType() { }

        public RawRequestHeaderType(string name, IEnumerable<string> values)
        {
            Name = name;
            Values = values;
        }
    }
}
