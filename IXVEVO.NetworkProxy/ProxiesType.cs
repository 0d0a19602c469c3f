/*
 * The proxy source each helper reports. All covers the GPO, DaaS and user IE sources together.
 */
namespace IXVEVO.NetworkProxy
{
    public enum ProxiesType
    {
        DirectNoProxy,
        GPOEnabled,
        UserIEEnabled,
        DaasEnabled,
        All
    }
}
