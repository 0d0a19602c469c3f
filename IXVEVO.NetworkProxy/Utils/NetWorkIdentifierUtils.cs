using System.Net.NetworkInformation;

namespace IXVEVO.NetworkProxy.Utils
{
    public static class NetWorkIdentifierUtils
    {
        /// <summary>
        /// Whether any network connection is available.
        /// </summary>
        public static bool Connected => NetworkInterface.GetIsNetworkAvailable();
    }
}
