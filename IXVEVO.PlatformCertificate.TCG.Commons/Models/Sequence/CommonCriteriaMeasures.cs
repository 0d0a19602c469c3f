/*
 * Converts a Common Criteria evaluation record between an object model and a DER SEQUENCE using
 * BouncyCastle. ToAsn1Object writes four fixed untagged fields and then up to five optional fields
 * under implicit context tags. The Asn1Object constructor reads that same layout back, so both
 * directions rely on the shared tag-number properties. Optional members left null, or OID strings
 * left empty, are absent from the encoding and come back as null after decoding.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;

using Commons.Utilities;
using Constant;
using Org.BouncyCastle.Asn1;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public sealed class CommonCriteriaMeasures : Asn1Encodable
{
    /// <summary>
    /// The encoder and the decoding constructor both use these tag numbers, so changing one changes
    /// the wire format in both directions at once.
    /// </summary>
    public static int StrengthOfFunctionTagNo => 0;
    public static int ProfileOidTagNo => 1;
    public static int ProfileUriTagNo => 2;
    public static int TargetOidTagNo => 3;
    public static int TargetUriTagNo => 4;

    public string Version { get; init; }
    public EvaluationAssuranceLevel AssuranceLevel { get; init; }
    public EvaluationStatus EvaluationStatus { get; init; }
    public bool Plus { get; init; }
    public StrengthOfFunction? StrengthOfFunction { get; init; }
    public string ProfileOid { get; init; }
    public UriReference ProfileUri { get; init; }
    public string TargetOid { get; init; }
    public UriReference TargetUri { get; init; }

    public override Asn1Object ToAsn1Object()
    {
        // These four fields are always present and untagged, in this order; the enum values are
        // cast to uint before being encoded as integers.
        var asn1EncodableVector = new Asn1EncodableVector
        {
            new DerIA5String(Version),
            new DerInteger((uint)AssuranceLevel),
            new DerInteger((uint)EvaluationStatus),
            DerBooleanConverter.ToDerBoolean(Plus),
        };

        // The optional fields use implicit tags [0] to [4] and are added in ascending tag order; a
        // null or empty OID string is left out.
        if (StrengthOfFunction is not null)
        {
            // With implicit tagging the INTEGER tag is replaced by context tag [0], so an enum
            // whose value is 2 becomes the bytes 80 01 02.
            asn1EncodableVector.Add(new DerTaggedObject(false, StrengthOfFunctionTagNo, new DerInteger((uint)StrengthOfFunction)));
        }

        if (!string.IsNullOrEmpty(ProfileOid))
        {
            // DerObjectIdentifier throws if the string is not valid dotted OID syntax.
            asn1EncodableVector.Add(new DerTaggedObject(false, ProfileOidTagNo, new DerObjectIdentifier(ProfileOid)));
        }

        if (ProfileUri is not null)
        {
            // The nested UriReference sequence keeps its content, but its SEQUENCE tag is replaced
            // by [2]; the decoder undoes this with Asn1Sequence.GetInstance(tagged, false).
            asn1EncodableVector.Add(new DerTaggedObject(false, ProfileUriTagNo, ProfileUri.ToAsn1Object()));
        }

        if (!string.IsNullOrEmpty(TargetOid))
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, TargetOidTagNo, new DerObjectIdentifier(TargetOid)));
        }

        if (TargetUri is not null)
        {
            asn1EncodableVector.Add(new DerTaggedObject(false, TargetUriTagNo, TargetUri.ToAsn1Object()));
        }

        return new DerSequence(asn1EncodableVector);
    }

    /// <summary>
    /// No argument is checked here; optional arguments left at their defaults are omitted when
    /// encoding.
    /// </summary>
    public CommonCriteriaMeasures(
        string version,
        EvaluationAssuranceLevel assuranceLevel,
        EvaluationStatus evaluationStatus,
        bool plus,
        StrengthOfFunction? strengthOfFunction = null,
        string profileOid = null,
        UriReference profileUri = null,
        string targetOid = null,
        UriReference targetUri = null)
    {
        Version = version;
        AssuranceLevel = assuranceLevel;
        EvaluationStatus = evaluationStatus;
        Plus = plus;
        StrengthOfFunction = strengthOfFunction;
        ProfileOid = profileOid;
        ProfileUri = profileUri;
        TargetOid = targetOid;
        TargetUri = targetUri;
    }

    /// <summary>
    /// Reads the four fixed fields in the order that ToAsn1Object writes them, then each optional
    /// field by its tag.
    /// </summary>
    public CommonCriteriaMeasures(Asn1Object asn1Object)
    {
        // The cast throws InvalidCastException when the object is not a sequence, and indexing
        // throws when fewer than four elements are present.
        var asn1Sequence = (Asn1Sequence)asn1Object;
        Version = DerIA5String.GetInstance(asn1Sequence[0]).GetString();
        // IntValueExact throws if the encoded integer does not fit in an int; the result is cast
        // to the enum without checking that it is a defined member.
        AssuranceLevel = (EvaluationAssuranceLevel)DerInteger.GetInstance(asn1Sequence[1]).IntValueExact;
        EvaluationStatus = (EvaluationStatus)DerInteger.GetInstance(asn1Sequence[2]).IntValueExact;
        Plus = DerBoolean.GetInstance(asn1Sequence[3]).IsTrue;

        // Every element after the fourth must be a tagged object, or Cast throws
        // InvalidCastException during enumeration; the tags may arrive in any order.
        foreach (var tagged in asn1Sequence.Skip(4).Cast<Asn1TaggedObject>())
        {
            // Each element is read with implicit tagging to match the encoder; a repeated tag
            // overwrites the earlier value, and a tag number outside 0 to 4 is skipped without
            // error.
            if (tagged.TagNo == StrengthOfFunctionTagNo)
                StrengthOfFunction = (StrengthOfFunction)DerInteger.GetInstance(tagged, false).IntValueExact;
            else if (tagged.TagNo == ProfileOidTagNo)
                ProfileOid = DerObjectIdentifier.GetInstance(tagged, false).Id;
            else if (tagged.TagNo == ProfileUriTagNo)
                ProfileUri = new UriReference(Asn1Sequence.GetInstance(tagged, false));
            else if (tagged.TagNo == TargetOidTagNo)
                TargetOid = DerObjectIdentifier.GetInstance(tagged, false).Id;
            else if (tagged.TagNo == TargetUriTagNo)
                TargetUri = new UriReference(Asn1Sequence.GetInstance(tagged, false));
        }
    }
}
