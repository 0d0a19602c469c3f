/*
 * Encodes one component address as a two-element DER sequence: the address type converted to its
 * object identifier, then the address value as a UTF-8 string, with no check of the value's
 * format.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using ObjectIdentifier;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class ComponentAddress : Asn1Encodable
{
    public AddressType AddressType { get; init; }
    public string AddressValue { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        return new DerSequence(AddressType.ToDerObjectIdentifier(), new DerUtf8String(AddressValue));
    }

    public ComponentAddress(AddressType addressType, string addressValue)
    {
        AddressType = addressType;
        AddressValue = addressValue;
    }
}
