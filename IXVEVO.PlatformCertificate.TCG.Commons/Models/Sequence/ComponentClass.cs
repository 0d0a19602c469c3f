/*
 * Encodes a component class as a DER sequence of its registry's object identifier and a four-byte
 * octet string.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;
using ObjectIdentifier;
using Commons.Utilities;

[ExcludeFromCodeCoverage]
public sealed class ComponentClass : Asn1Encodable
{
    public static int ComponentClassValueSize => 4;

    public ComponentClassRegistry ComponentClassRegistry { get; init; }
    public string ComponentClassValue { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        // The value is read as hex and right-aligned in 4 bytes, so "20010" becomes 00 02 00 10.
        // Longer values keep only their low 4 bytes, and unparsable input gives an empty octet
        // string.
        return new DerSequence(ComponentClassRegistry.ToDerObjectIdentifier(), new DerOctetString(OctetConverter.GetOctetByteArray(ComponentClassValue, ComponentClassValueSize)));
    }

    public ComponentClass(ComponentClassRegistry componentClassRegistry, string componentClassValue)
    {
        ComponentClassRegistry = componentClassRegistry;
        ComponentClassValue = componentClassValue;
    }
}
