/*
 * Encodes an attribute certificate reference as a DER sequence of the hash algorithm followed by
 * an octet string.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Diagnostics.CodeAnalysis;
using System.Text;

[ExcludeFromCodeCoverage]
public sealed class AttributeCertificateIdentifier : Asn1Encodable
{
    public AlgorithmIdentifier HashAlgorithm { get; init; }
    public string HashOverSignatureValue { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        // The octet string holds the UTF-8 bytes of the string's text, not parsed hex, so "ab"
        // yields two bytes, one per character.
        return new DerSequence(HashAlgorithm, new DerOctetString(Encoding.UTF8.GetBytes(HashOverSignatureValue)));
    }

    public AttributeCertificateIdentifier(AlgorithmIdentifier hashAlgorithm, string hashOverSignatureValue)
    {
        HashAlgorithm = hashAlgorithm;
        HashOverSignatureValue = hashOverSignatureValue;
    }
}
