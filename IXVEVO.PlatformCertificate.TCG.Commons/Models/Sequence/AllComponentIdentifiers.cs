/*
 * Collects a platform's component identifiers by hardware role and encodes them as one DER
 * sequence. ToAsn1Object walks the fields in a fixed order: baseboard, BIOS, chassis and CPU, then
 * the graphics, network, memory and storage collections. It adds each single identifier only when
 * it is not null, and each collection, as a nested sequence, only when it has elements. Elements
 * carry no tags, so an element's position depends on which earlier fields were present.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class AllComponentIdentifiers : Asn1Encodable
{
    public ComponentIdentifier BaseboardComponentIdentifier { get; init; }
    public ComponentIdentifier BiosComponentIdentifier { get; init; }
    public ComponentIdentifier ChassisComponentIdentifier { get; init; }
    public ComponentIdentifier CpuComponentIdentifier { get; init; }
    public IEnumerable<ComponentIdentifier> GfxComponentIdentifiers { get; init; }
    public IEnumerable<ComponentIdentifier> NicComponentIdentifiers { get; init; }
    public IEnumerable<ComponentIdentifier> RamComponentIdentifiers { get; init; }
    public IEnumerable<ComponentIdentifier> StorageComponentIdentifiers { get; init; }

    /// <summary>
    /// Starts the four collections empty so that ToAsn1Object can call Any() on them and skip them,
    /// while the four single identifiers stay null and are skipped as well.
    /// </summary>
    public AllComponentIdentifiers()
    {
        GfxComponentIdentifiers = Array.Empty<ComponentIdentifier>();
        NicComponentIdentifiers = Array.Empty<ComponentIdentifier>();
        RamComponentIdentifiers = Array.Empty<ComponentIdentifier>();
        StorageComponentIdentifiers = Array.Empty<ComponentIdentifier>();
    }

    /// <summary>
    /// Stores every argument as given, with no null or content checks.
    /// </summary>
    public AllComponentIdentifiers(
        ComponentIdentifier baseboardComponentIdentifier,
        ComponentIdentifier biosComponentIdentifier,
        ComponentIdentifier chassisComponentIdentifier,
        ComponentIdentifier cpuComponentIdentifier,
        IEnumerable<ComponentIdentifier> gfxComponentIdentifiers,
        IEnumerable<ComponentIdentifier> nicComponentIdentifiers,
        IEnumerable<ComponentIdentifier> ramComponentIdentifiers,
        IEnumerable<ComponentIdentifier> storageComponentIdentifiers)
    {
        BaseboardComponentIdentifier = baseboardComponentIdentifier;
        BiosComponentIdentifier = biosComponentIdentifier;
        ChassisComponentIdentifier = chassisComponentIdentifier;
        CpuComponentIdentifier = cpuComponentIdentifier;
        GfxComponentIdentifiers = gfxComponentIdentifiers;
        NicComponentIdentifiers = nicComponentIdentifiers;
        RamComponentIdentifiers = ramComponentIdentifiers;
        StorageComponentIdentifiers = storageComponentIdentifiers;
    }

    /// <summary>
    /// Example: with only CpuComponentIdentifier set and two RAM entries, the result has two
    /// elements: the CPU identifier's encoding, then a sequence holding the two RAM encodings in
    /// enumeration order.
    /// </summary>
    public override Asn1Object ToAsn1Object()
    {
        var asn1EncodableVector = new Asn1EncodableVector();

        AddIfNotNull(ref asn1EncodableVector, BaseboardComponentIdentifier);
        AddIfNotNull(ref asn1EncodableVector, BiosComponentIdentifier);
        AddIfNotNull(ref asn1EncodableVector, ChassisComponentIdentifier);
        AddIfNotNull(ref asn1EncodableVector, CpuComponentIdentifier);
        AddIfAny(ref asn1EncodableVector, GfxComponentIdentifiers);
        AddIfAny(ref asn1EncodableVector, NicComponentIdentifiers);
        AddIfAny(ref asn1EncodableVector, RamComponentIdentifiers);
        AddIfAny(ref asn1EncodableVector, StorageComponentIdentifiers);

        return new DerSequence(asn1EncodableVector);
    }

    /// <summary>
    /// Leaves an empty collection out entirely instead of writing an empty nested sequence.
    /// </summary>
    private static void AddIfAny(ref Asn1EncodableVector asn1EncodableVector, IEnumerable<ComponentIdentifier> componentIdentifiers)
    {
        if (componentIdentifiers.Any())
        {
            asn1EncodableVector.Add(ToDerSequence(componentIdentifiers));
        }
    }

    private static void AddIfNotNull(ref Asn1EncodableVector asn1EncodableVector, ComponentIdentifier componentIdentifier)
    {
        if (componentIdentifier is not null)
        {
            asn1EncodableVector.Add(componentIdentifier.ToAsn1Object());
        }
    }
    /// <summary>
    /// Encodes each identifier in the order the collection enumerates it, reading the collection a
    /// second time after the Any() check in AddIfAny.
    /// </summary>
    private static DerSequence ToDerSequence(IEnumerable<ComponentIdentifier> componentIdentifiers)
    {
        var asn1EncodableVector = new Asn1EncodableVector();
        foreach (var componentIdentifier in componentIdentifiers)
        {
            asn1EncodableVector.Add(componentIdentifier.ToAsn1Object());
        }

        return new DerSequence(asn1EncodableVector);
    }
}
