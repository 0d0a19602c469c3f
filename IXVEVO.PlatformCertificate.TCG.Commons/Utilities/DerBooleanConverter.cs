/*
 * Maps a bool to the library's shared DerBoolean.True or DerBoolean.False instance.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Utilities;

using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public static class DerBooleanConverter
{
    public static DerBoolean ToDerBoolean(bool value)
    {
        return value ? DerBoolean.True : DerBoolean.False;
    }
}
