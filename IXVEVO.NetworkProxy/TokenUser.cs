/*
 * Managed layouts of the Win32 TOKEN_USER and SID_AND_ATTRIBUTES structures. Sid is a raw pointer.
 */
using System;

namespace IXVEVO.NetworkProxy
{
    public struct TokenUser
    {
        public SidAndAttributes User;
    }

    public struct SidAndAttributes
    {
        public IntPtr Sid;
        public int Attributes;
    }
}
