using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IXVEVO.NetworkProxy.Utils
{
    /// <summary>
    /// A Windows access token, closed with CloseHandle when disposed.
    /// </summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle() : base(true) { }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        protected override bool ReleaseHandle() => CloseHandle(handle);
    }
}
