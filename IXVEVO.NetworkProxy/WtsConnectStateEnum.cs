/*
 * Session connection states in Win32 WTS_CONNECTSTATE_CLASS order, so WTSActive is 0 and WTSInit
 * is 9.
 */
namespace IXVEVO.NetworkProxy
{
    enum WtsConnectStateEnum
    {
        WTSActive,
        WTSConnected,
        WTSConnectQuery,
        WTSShadow,
        WTSDisconnected,
        WTSIdle,
        WTSListen,
        WTSReset,
        WTSDown,
        WTSInit
    }
}
