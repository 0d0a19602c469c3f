/*
 * Encodes an issuer and serial number as a DER sequence of the issuer's general names, then the
 * serial as an integer. Because the serial is a uint, it is never negative.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class IssuerSerial : Asn1Encodable
{
    public GeneralNames Issuer { get; init; }
    public uint Serial { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        return new DerSequence(Issuer, new DerInteger(Serial));
    }

    public IssuerSerial(GeneralNames issuer, uint serial)
    {
        Issuer = issuer;
        Serial = serial;
    }
}
