/*
 * Policy kinds whose EnumMember values are their serialized names, so ProxyStatic serializes as
 * "Proxy-Static". The two proxy members tag the static and dynamic ProxyInformation records.
 */
using System.Runtime.Serialization;

namespace IXVEVO.NetworkProxy
{
    public enum PolicyEnum
    {
        [EnumMember(Value = "Version")]
        Version,

        [EnumMember(Value = "Proxy-Static")]
        ProxyStatic,

        [EnumMember(Value = "Proxy-Dynamic")]
        ProxyDynamic,

        [EnumMember(Value = "Proxy")]
        Proxy,

        [EnumMember(Value = "None")]
        None
    }
}
