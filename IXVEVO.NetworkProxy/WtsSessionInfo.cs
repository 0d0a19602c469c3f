/*
 * Layout of one ANSI WTS_SESSION_INFO entry. The station name is marshalled from an ANSI string
 * pointer.
 */
using System.Runtime.InteropServices;

namespace IXVEVO.NetworkProxy
{
    struct WtsSessionInfo
    {
        public uint SessionID;

        [MarshalAs(UnmanagedType.LPStr)]
        public string pWinStationName;

        public WtsConnectStateEnum State;
    }
}
