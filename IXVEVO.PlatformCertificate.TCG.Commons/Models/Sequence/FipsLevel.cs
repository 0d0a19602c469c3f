/*
 * Holds a FIPS level and converts it to and from a DER sequence of an IA5 version string, an
 * integer level and a boolean plus flag.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Commons.Utilities;
using Constant;
using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class FipsLevel : Asn1Encodable
{
    public string Version { get; init; }
    public SecurityLevel Level { get; init; }
    public bool Plus { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        return new DerSequence(
            new DerIA5String(Version),
            new DerInteger((int)Level),
            DerBooleanConverter.ToDerBoolean(Plus));
    }

    public FipsLevel(string version, SecurityLevel level, bool plus)
    {
        Version = version;
        Level = level;
        Plus = plus;
    }

    /// <summary>
    /// Reads the fields in the order that ToAsn1Object writes them.
    /// </summary>
    public FipsLevel(Asn1Object asn1Object)
    {
        // Throws unless the object is a sequence of at least three elements, and ignores any extra
        // elements.
        var asn1Sequence = (Asn1Sequence)asn1Object;
        Version = DerIA5String.GetInstance(asn1Sequence[0]).GetString();
        // IntValueExact throws if the value does not fit an int, while the enum cast accepts any
        // int, whether or not it names a SecurityLevel member.
        Level = (SecurityLevel)DerInteger.GetInstance(asn1Sequence[1]).IntValueExact;
        Plus = DerBoolean.GetInstance(asn1Sequence[2]).IsTrue;
    }
}
