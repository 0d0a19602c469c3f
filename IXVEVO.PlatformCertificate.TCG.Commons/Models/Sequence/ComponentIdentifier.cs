/*
 * Builds the DER SEQUENCE for a platform component's identity from an object model using
 * BouncyCastle; it only encodes and has no decoding path. Class, manufacturer and model always
 * come first, followed by optional fields under implicit context tags [0] to [7]. Tag [2] is
 * filled from the fixed ComponentManufacturerId string on every call, while the other optional
 * fields depend on which constructor arguments were given. A private helper gathers the address
 * entries into a nested sequence, and the certificate and URI references encode themselves through
 * their own ToAsn1Object.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Commons.Utilities;
using Constant;
using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class ComponentIdentifier : Asn1Encodable
{
    /// <summary>
    /// ToAsn1Object adds the optional fields in the ascending order of these numbers, so a new
    /// field needs both a number and a matching position there.
    /// </summary>
    public static int ComponentSerialTagNo => 0;

    public static int ComponentRevisionTagNo => 1;

    public static int ComponentManufactureridTagNo => 2;

    public static int FieldReplaceableTagNo => 3;

    public static int ComponentAddressesTagNo => 4;

    public static int ComponentPlatformCertTagNo => 5;

    public static int ComponentPlatformCertUriTagNo => 6;

    public static int StatusTagNo => 7;

    /// <summary>
    /// This instance property holds the same OID string as ManufacturerId.ManufacturerIdentifier.
    /// </summary>
    public string ComponentManufacturerId => "1.3.6.1.4.1";

    public ComponentClass ComponentClass { get; init; }
    public string ComponentManufacturer { get; init; }
    public string ComponentModel { get; init; }
    public string ComponentSerial { get; init; }
    public string ComponentRevision { get; init; }
    public bool? FieldReplaceable { get; init; }
    /// <summary>
    /// Null and an empty collection encode the same way: the [4] field is left out.
    /// </summary>
    public ICollection<ComponentAddress> ComponentAddresses { get; init; }
    public CertificateIdentifier ComponentPlatformCert { get; init; }
    public UriReference ComponentPlatformCertUri { get; init; }
    public AttributeStatus? Status { get; init; }

    /// <summary>
    /// Only class, manufacturer and model have no default. Nothing is validated, so a null
    /// ComponentClass fails only later, in ToAsn1Object, with a NullReferenceException.
    /// </summary>
    public ComponentIdentifier(
        ComponentClass componentClass,
        string componentManufacturer,
        string componentModel,
        string componentSerial = null,
        string componentRevision = null,
        bool? fieldReplaceable = null,
        ICollection<ComponentAddress> componentAddresses = null,
        CertificateIdentifier componentPlatformCert = null,
        UriReference componentPlatformCertUri = null,
        AttributeStatus? status = null)
    {
        ComponentClass = componentClass;
        ComponentManufacturer = componentManufacturer;
        ComponentModel = componentModel;
        ComponentSerial = componentSerial;
        ComponentRevision = componentRevision;
        FieldReplaceable = fieldReplaceable;
        ComponentAddresses = componentAddresses;
        ComponentPlatformCert = componentPlatformCert;
        ComponentPlatformCertUri = componentPlatformCertUri;
        Status = status;
    }

    /// <summary>
    /// Class, manufacturer and model are required and untagged; the optional fields that follow use
    /// implicit tags [0] to [7] in ascending order.
    /// </summary>
    public override Asn1Object ToAsn1Object()
    {
        var asn1EncodableVector = new Asn1EncodableVector
        {
            ComponentClass.ToAsn1Object(),
            new DerUtf8String(ComponentManufacturer),
            new DerUtf8String(ComponentModel)
        };

        // A null or empty serial or revision string is omitted rather than encoded as an empty
        // string.
        if (!string.IsNullOrEmpty(ComponentSerial))
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, ComponentSerialTagNo, new DerUtf8String(ComponentSerial)));
        }

        if (!string.IsNullOrEmpty(ComponentRevision))
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, ComponentRevisionTagNo, new DerUtf8String(ComponentRevision)));
        }

        // The manufacturer OID at tag [2] is always written, whatever the other optional fields
        // hold.
        asn1EncodableVector.Add(new DerTaggedObject(false, ComponentManufactureridTagNo, new DerObjectIdentifier(ComponentManufacturerId)));

        if (FieldReplaceable is not null)
        {
            // The cast cannot fail because the null case was excluded just above; false is still
            // written, since only null omits the field.
            asn1EncodableVector.Add(new DerTaggedObject(false, FieldReplaceableTagNo, DerBooleanConverter.ToDerBoolean((bool)FieldReplaceable)));
        }

        // A null or empty address collection is omitted.
        if (ComponentAddresses?.Count > 0)
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, ComponentAddressesTagNo, ComponentAddressesToDerSequence(ComponentAddresses)));
        }

        if (ComponentPlatformCert is not null)
        {
            // The certificate identifier's own encoding is placed under implicit tag [5], which
            // replaces its outer tag rather than wrapping it.
            asn1EncodableVector.Add(new DerTaggedObject(false, ComponentPlatformCertTagNo, ComponentPlatformCert.ToAsn1Object()));
        }

        if (ComponentPlatformCertUri is not null)
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, ComponentPlatformCertUriTagNo, ComponentPlatformCertUri.ToAsn1Object()));
        }

        if (Status is not null)
        {
            // The status is encoded as the integer value of the enum.
            asn1EncodableVector.Add(new DerTaggedObject(false, StatusTagNo, new DerInteger((int)Status)));
        }

        // For example, a component with serial "A1", FieldReplaceable true and nothing else
        // encodes as class, manufacturer, model, [0] "A1", [2] the fixed OID and [3] TRUE;
        // revision, addresses, certificate, URI and status are absent.
        return new DerSequence(asn1EncodableVector);
    }

    /// <summary>
    /// Addresses keep the collection's enumeration order.
    /// </summary>
    private static DerSequence ComponentAddressesToDerSequence(ICollection<ComponentAddress> componentAddresses)
    {
        var asn1EncodableVector = new Asn1EncodableVector();
        // Each address encodes itself. The caller only calls this when the collection has at least
        // one entry, so the result is never an empty sequence.
        foreach (var componentAddress in componentAddresses)
        {
            asn1EncodableVector.Add(componentAddress.ToAsn1Object());
        }

        return new DerSequence(asn1EncodableVector);
    }
}
