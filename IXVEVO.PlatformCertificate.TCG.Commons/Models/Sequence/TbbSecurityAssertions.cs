namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence
{
    using System;
    using System.Globalization;
    using System.Linq;
    using IXVEVO.PlatformCertificate.TCG.Commons.Utilities;
    using Org.BouncyCastle.Asn1;
    using Version = Constant.Version;

    /// <summary>
    /// Represents the ASN.1 sequence <code>TBBSecurityAssertions</code>.
    /// </summary>
    public sealed class TbbSecurityAssertions : Asn1Encodable
    {
        /// <summary>
        /// Context tag numbers for the optional fields. The encoder writes them as implicit tags,
        /// so changing a number changes the encoded form.
        /// </summary>
        public static int CcInfoTagNo => 0;
        public static int FipsLevelTagNo => 1;
        public static int RtmTagNo => 2;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public Version Version { get; init; }

        /// <summary>
        /// Indicates whether the manufacturer is ISO 9000 certified.
        /// </summary>
        public bool Iso9000Certified { get; init; }

        /// <summary>
        /// Gets the optional Common Criteria measures.
        /// </summary>
        public CommonCriteriaMeasures CcInfo { get; init; }

        /// <summary>
        /// Gets the optional FIPS level.
        /// </summary>
        public FipsLevel FipsLevel { get; init; }

        /// <summary>
        /// Gets the optional Root of Trust for Measurement (RTM) type.
        /// </summary>
        public Constant.MeasurementRootType? RtmType { get; init; }

        /// <summary>
        /// Gets the optional ISO 9000 URI.
        /// </summary>
        public string Iso9000Uri { get; init; }

        /// <summary>
        /// Encodes the fields in this order: version, the optional tagged fields, the ISO 9000
        /// flag, then the optional URI. The optional fields are left out rather than written as
        /// empty.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            // The version is always written first, as an integer taken from its enum value.
            var asn1EncodableVector = new Asn1EncodableVector { new DerInteger((uint)Version) };

            if (CcInfo != null)
            {
                asn1EncodableVector.Add(new DerTaggedObject(false, CcInfoTagNo, CcInfo.ToAsn1Object()));
            }

            if (FipsLevel != null)
            {
                asn1EncodableVector.Add(new DerTaggedObject(false, FipsLevelTagNo, FipsLevel.ToAsn1Object()));
            }

            // A null RtmType writes nothing. Any set value, including the first enum member, is
            // written under tag 2.
            if (RtmType is not null)
            {
                asn1EncodableVector.Add(new DerTaggedObject(false, RtmTagNo, new DerInteger((uint)RtmType)));
            }

            // The flag is always written, even when it is false.
            asn1EncodableVector.Add(DerBooleanConverter.ToDerBoolean(Iso9000Certified));

            // Both null and empty strings are left out, so an empty URI does not survive encoding.
            if (!string.IsNullOrEmpty(Iso9000Uri))
            {
                asn1EncodableVector.Add(new DerIA5String(Iso9000Uri));
            }

            return new DerSequence(asn1EncodableVector);
        }

        /// <summary>
        /// Simple Constructor.
        /// </summary>
        public TbbSecurityAssertions()
        {
            // The default state is version V1 and not certified. The sequence reader returns this
            // same state for short input.
            Version = Version.V1;
            Iso9000Certified = false;
        }

        /// <summary>
        /// Constructs a object of the <see cref="TbbSecurityAssertions"/> sequence.
        /// </summary>
        /// <param name="version"> The version </param>
        /// <param name="iso9000Certified"> Indicates whether the manufacturer is ISO 9000 certified </param>
        /// <param name="ccInfo"> The Common Criteria measures (optional) </param>
        /// <param name="fipsLevel"> The FIPS level (optional) </param>
        /// <param name="rtmType"> The Root of Trust for Measurement (RTM) type (optional) </param>
        /// <param name="iso9000Uri"> The ISO 9000 URI (optional) </param>
        public TbbSecurityAssertions(Version version, bool iso9000Certified, CommonCriteriaMeasures ccInfo = null, FipsLevel fipsLevel = null, Constant.MeasurementRootType? rtmType = null, string iso9000Uri = null)
        {
            Version = version;
            CcInfo = ccInfo;
            FipsLevel = fipsLevel;
            RtmType = rtmType;
            Iso9000Certified = iso9000Certified;
            Iso9000Uri = iso9000Uri;
        }

        /// <summary>
        /// Constructs a object of the <see cref="TbbSecurityAssertions"/> sequence.
        /// </summary>
        /// <param name="asn1Object"> An <see cref="Asn1Object"/> object with TBBSecurityAssertions data. </param>
        public TbbSecurityAssertions(Asn1Object asn1Object)
        {
            var asn1Encodables = ((Asn1Sequence)asn1Object).ToArray();

            // A sequence with fewer than two elements, short of the version and the flag that are
            // always written, produces the defaults instead of throwing.
            if (asn1Encodables.Length < 2)
            {
                Version = Version.V1;
                Iso9000Certified = false;
                return;
            }

            // A fixed culture keeps number parsing the same whatever the host's locale.
            var enUsCultureInfo = new CultureInfo("en-US");
            var version = (Version)uint.Parse(asn1Encodables[0]?.ToString() ?? "-1", enUsCultureInfo);

            // The version has been read. The optional fields that may follow it are known by their
            // tags, the flag and the URI by their types.
            asn1Encodables = asn1Encodables.Skip(1).ToArray();

            CommonCriteriaMeasures ccInfo = null;
            FipsLevel fipsLevel = null;
            Constant.MeasurementRootType? rtmType = null;
            var iso9000Certified = false;
            string iso9000Uri = null;

            for (var index = 0; index < asn1Encodables.Length; index++)
            {
                var value = asn1Encodables[index].ToString();

                switch (asn1Encodables[index])
                {
                    case Asn1TaggedObject tagged when tagged.TagNo == CcInfoTagNo:
                        ccInfo = new CommonCriteriaMeasures(Asn1Sequence.GetInstance(tagged, false));
                        break;

                    case Asn1TaggedObject tagged when tagged.TagNo == FipsLevelTagNo:
                        fipsLevel = new FipsLevel(Asn1Sequence.GetInstance(tagged, false));
                        break;

                    case Asn1TaggedObject tagged when tagged.TagNo == RtmTagNo:
                        rtmType = (Constant.MeasurementRootType)DerInteger.GetInstance(tagged, false).IntValueExact;
                        break;

                    case DerBoolean:
                        iso9000Certified = bool.Parse(value ?? "false");
                        break;

                    case DerIA5String:
                        iso9000Uri = value;
                        break;
                }
            }

            Version = version;
            CcInfo = ccInfo;
            FipsLevel = fipsLevel;
            RtmType = rtmType;
            Iso9000Certified = iso9000Certified;
            Iso9000Uri = iso9000Uri;
        }
    }
}
