/*
 * Encodes a named property as a DER sequence of a UTF-8 name and a UTF-8 value, followed by an
 * optional attribute status.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Commons.Utilities;
using Constant;
using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;


[ExcludeFromCodeCoverage]
public sealed class Properties : Asn1Encodable
{
    public static int AttributeStatusTagNo => 0;
    public string PropertyName { get; init; }
    public string PropertyValue { get; init; }
    public AttributeStatus? AttributeStatus { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        var asn1EncodableVector = new Asn1EncodableVector
        {
            new DerUtf8String(PropertyName),
            new DerUtf8String(PropertyValue),
        };

        // When set, the status goes in as its enum's integer value under implicit context tag [0],
        // giving a third element; otherwise the sequence holds just the name and value.
        if (AttributeStatus is not null)
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, AttributeStatusTagNo, new DerInteger((int)AttributeStatus)));
        }

        return new DerSequence(asn1EncodableVector);
    }

    public Properties(
        string propertyName,
        string propertyValue,
        AttributeStatus? attributeStatus = null
        )
    {
        PropertyName = propertyName;
        PropertyValue = propertyValue;
        AttributeStatus = attributeStatus;
    }
}
