using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using log4net;

namespace IXVEVO.NetworkProxy.Utils
{
    /// <summary>
    /// The logged-in user of the active session, found through the WTS and token APIs.
    /// </summary>
    public static class CurrentUserUtils
    {
        private static readonly ILog Log = LogHelper.GetLogger(typeof(CurrentUserUtils));

        // WTSGetActiveConsoleSessionId's answer when no session is attached.
        private const uint NoSessionId = 0xFFFFFFFF;

        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessionsA", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool WTSEnumerateSessions(IntPtr server, int reserved, int version, out IntPtr sessionInfo, out int count);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// Only SYSTEM may query a session's token; on true, the caller owns the token.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WTSQueryUserToken(uint sessionId, out SafeTokenHandle token);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetTokenInformation(IntPtr token, TokenInformationEnum informationClass, IntPtr information, int length, out int returnLength);

        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSidW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr stringSid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr memory);

        /// <summary>
        /// The id of the first active session on this server.
        /// </summary>
        public static uint GetActiveSessionId()
        {
            if (!WTSEnumerateSessions(IntPtr.Zero, 0, 1, out var sessionInfo, out var count))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                var size = Marshal.SizeOf(typeof(WtsSessionInfo));
                for (var index = 0; index < count; index++)
                {
                    var session = (WtsSessionInfo)Marshal.PtrToStructure(sessionInfo + index * size, typeof(WtsSessionInfo));
                    if (session.State == WtsConnectStateEnum.WTSActive)
                        return session.SessionID;
                }

                return NoSessionId;
            }
            finally
            {
                WTSFreeMemory(sessionInfo);
            }
        }

        /// <summary>
        /// The SID string of the active session's user; where no session token can be had (not
        /// SYSTEM), of the current process's user. Empty when neither can be read.
        /// </summary>
        public static string UserSid()
        {
            try
            {
                if (WTSQueryUserToken(GetActiveSessionId(), out var sessionToken))
                {
                    using (sessionToken)
                        return TokenUserSid(sessionToken.DangerousGetHandle());
                }

                using (var identity = WindowsIdentity.GetCurrent())
                    return TokenUserSid(identity.Token);
            }
            catch (Exception exception)
            {
                Log.Error("Unable to read the current user's SID", exception);
                return string.Empty;
            }
        }

        private static string TokenUserSid(IntPtr token)
        {
            // The first call only asks for the size of the buffer.
            GetTokenInformation(token, TokenInformationEnum.TokenUser, IntPtr.Zero, 0, out var length);
            var buffer = Marshal.AllocHGlobal(length);
            try
            {
                if (!GetTokenInformation(token, TokenInformationEnum.TokenUser, buffer, length, out length))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                var tokenUser = (TokenUser)Marshal.PtrToStructure(buffer, typeof(TokenUser));
                if (!ConvertSidToStringSid(tokenUser.User.Sid, out var stringSid))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                try
                {
                    return Marshal.PtrToStringUni(stringSid);
                }
                finally
                {
                    LocalFree(stringSid);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
