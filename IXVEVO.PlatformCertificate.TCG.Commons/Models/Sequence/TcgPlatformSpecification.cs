namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence
{
    using System;
    using System.Globalization;
    using IXVEVO.PlatformCertificate.TCG.Commons.Utilities;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 sequence <code>TCGPlatformSpecification</code>.
    /// </summary>
    public sealed class TcgPlatformSpecification : Asn1Encodable
    {
        /// <summary>
        /// PlatformClass is written as exactly this many octets.
        /// </summary>
        public static int PlatformClassSize => 4;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public TcgSpecificationVersion Version { get; init; }

        /// <summary>
        /// Gets the platform class.
        /// </summary>
        public string PlatformClass { get; init; }

        /// <summary>
        /// Encodes the version sequence followed by the platform class octet string.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(
                Version.ToAsn1Object(),
                new DerOctetString(OctetConverter.GetOctetByteArray(PlatformClass, PlatformClassSize))
            );
        }

        /// <summary>
        /// Simple Constructor.
        /// </summary>
        public TcgPlatformSpecification()
        {
            // The default is version 0.0.0 with an empty class. The reader returns this same state
            // for short input.
            Version = new TcgSpecificationVersion(0, 0, 0);
            PlatformClass = string.Empty;
        }

        /// <summary>
        /// Constructs a object of the <see cref="TcgPlatformSpecification"/> sequence.
        /// </summary>
        /// <param name="version"> The version </param>
        /// <param name="platformClass"> The platform class </param>
        public TcgPlatformSpecification(TcgSpecificationVersion version, string platformClass)
        {
            Version = version;
            PlatformClass = platformClass;
        }

        /// <summary>
        /// Constructs a object of the <see cref="TcgPlatformSpecification"/> sequence.
        /// </summary>
        /// <param name="asn1Object"> An <see cref="Asn1Object"/> object with TCGPlatformSpecification data. </param>
        public TcgPlatformSpecification(Asn1Object asn1Object)
        {
            var asn1Encodables = ((Asn1Sequence)asn1Object).ToArray();

            // A sequence with fewer than two elements produces the defaults instead of throwing.
            if (asn1Encodables.Length < 2)
            {
                Version = new TcgSpecificationVersion(0, 0, 0);
                PlatformClass = string.Empty;
                return;
            }

            var enUsCultureInfo = new CultureInfo("en-US");
            // Takes the text form of the version sequence, for example "[1, 2, 3]", strips the
            // brackets and splits it on commas.
            var versions = asn1Encodables[0]?.ToString()?.Replace("[", string.Empty).Replace("]", string.Empty).Split(',');
            var majorVersion = 0;
            var minorVersion = 0;
            var revision = 0;

            // Any other element count leaves the version at 0.0.0.
            if (versions is { Length: 3 })
            {
                majorVersion = int.Parse(versions[0].Trim(), enUsCultureInfo);
                minorVersion = int.Parse(versions[1].Trim(), enUsCultureInfo);
                revision = int.Parse(versions[2].Trim(), enUsCultureInfo);
            }

            var classBytes = ((Asn1OctetString)asn1Encodables[1].ToAsn1Object()).GetOctets();

            Version = new TcgSpecificationVersion(majorVersion, minorVersion, revision);
            // The class is read back in hyphenated hex form, for example "00-00-00-01", not in its
            // original input form.
            PlatformClass = BitConverter.ToString(classBytes);
        }
    }
}
