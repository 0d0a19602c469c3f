/*
 * Encodes a fixed value with no fields: a one-element DER sequence holding the object identifier
 * from ManufacturerIdentifier.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class ManufacturerId : Asn1Encodable
{
    public static string ManufacturerIdentifier => "1.3.6.1.4.1";

    public override Asn1Object ToAsn1Object()
    {
        return new DerSequence(new DerObjectIdentifier(ManufacturerIdentifier));
    }
}
