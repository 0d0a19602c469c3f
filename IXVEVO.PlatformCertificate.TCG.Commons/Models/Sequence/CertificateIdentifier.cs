/*
 * Encodes a certificate reference as a DER sequence holding an attribute-certificate identifier,
 * an issuer/serial pair, or both, each of them optional.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class CertificateIdentifier : Asn1Encodable
{
    public static int AttributeCertificateIdentifierTagNo => 0;
    public static int IssuerSerialTagNo => 1;

    public AttributeCertificateIdentifier AttributeCertIdentifier { get; init; }
    public IssuerSerial GenericCertIdentifier { get; init; }

    /// <summary>
    /// Each present field is wrapped in an implicit context tag, [0] then [1], in that order. Null
    /// fields are left out, so with both null the result is an empty sequence.
    /// </summary>
    public override Asn1Object ToAsn1Object()
    {
        var asn1EncodableVector = new Asn1EncodableVector();

        if (AttributeCertIdentifier is not null)
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, AttributeCertificateIdentifierTagNo, AttributeCertIdentifier.ToAsn1Object()));
        }

        if (GenericCertIdentifier is not null)
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, IssuerSerialTagNo, GenericCertIdentifier.ToAsn1Object()));
        }

        return new DerSequence(asn1EncodableVector);
    }

    public CertificateIdentifier(AttributeCertificateIdentifier attributeCertIdentifier = null, IssuerSerial genericCertIdentifier = null)
    {
        AttributeCertIdentifier = attributeCertIdentifier;
        GenericCertIdentifier = genericCertIdentifier;
    }
}
