/*
 * Describes a platform's configuration and encodes it as a DER sequence of up to four optional
 * parts: inline component identifiers, a URI reference to them, inline platform properties, and a
 * URI reference to those. Each present part gets an implicit context tag from 0 to 3, and the
 * parts are written in tag order. The two private helpers turn the inline collections into nested
 * sequences.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;

public sealed class PlatformConfiguration : Asn1Encodable
{
    public static int ComponentIdentifiersTagNo => 0;
    public static int ComponentIdentifiersUriTagNo => 1;
    public static int PlatformPropertiesTagNo => 2;
    public static int PlatformPropertiesUriTagNo => 3;

    public ICollection<ComponentIdentifier> ComponentIdentifiers { get; init; }
    public UriReference ComponentIdentifiersUri { get; init; }
    public ICollection<Properties> PlatformProperties { get; init; }
    public UriReference PlatformPropertiesUri { get; init; }

    /// <summary>
    /// A collection is written only when it is non-null and non-empty, and a URI only when it is
    /// non-null, so with nothing set the result is an empty sequence. Example: two properties plus
    /// a properties URI give [2] wrapping a two-element sequence, then [3].
    /// </summary>
    public override Asn1Object ToAsn1Object()
    {
        var encodableVector = new Asn1EncodableVector();

        if (ComponentIdentifiers?.Count > 0)
        {
            encodableVector.Add(new DerTaggedObject(false, ComponentIdentifiersTagNo, ComponentIdentifiersToDerSequence()));
        }

        if (ComponentIdentifiersUri is not null)
        {
            encodableVector.Add(new DerTaggedObject(false, ComponentIdentifiersUriTagNo, ComponentIdentifiersUri.ToAsn1Object()));
        }

        if (PlatformProperties?.Count > 0)
        {
            encodableVector.Add(new DerTaggedObject(false, PlatformPropertiesTagNo, PlatformPropertiesToDerSequence()));
        }

        if (PlatformPropertiesUri is not null)
        {
            encodableVector.Add(new DerTaggedObject(false, PlatformPropertiesUriTagNo, PlatformPropertiesUri.ToAsn1Object()));
        }

        return new DerSequence(encodableVector);
    }

    public PlatformConfiguration(
        ICollection<ComponentIdentifier> componentIdentifiers = null,
        UriReference componentIdentifiersUri = null,
        ICollection<Properties> platformProperties = null,
        UriReference platformPropertiesUri = null)
    {
        ComponentIdentifiers = componentIdentifiers;
        ComponentIdentifiersUri = componentIdentifiersUri;
        PlatformProperties = platformProperties;
        PlatformPropertiesUri = platformPropertiesUri;
    }

    /// <summary>
    /// Encodes each identifier in the collection's enumeration order; ToAsn1Object calls this only
    /// after checking Count.
    /// </summary>
    private DerSequence ComponentIdentifiersToDerSequence()
    {
        var encodableVector = new Asn1EncodableVector();
        foreach (var componentIdentifier in ComponentIdentifiers ?? Enumerable.Empty<ComponentIdentifier>())
        {
            encodableVector.Add(componentIdentifier.ToAsn1Object());
        }
        return new DerSequence(encodableVector);
    }

    /// <summary>
    /// Follows the same pattern for properties, encoding each one through Properties.ToAsn1Object.
    /// </summary>
    private DerSequence PlatformPropertiesToDerSequence()
    {
        var encodableVector = new Asn1EncodableVector();
        foreach (var platformProperty in PlatformProperties ?? Enumerable.Empty<Properties>())
        {
            encodableVector.Add(platformProperty.ToAsn1Object());
        }
        return new DerSequence(encodableVector);
    }
}
