namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence
{
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 sequence <code>TCGSpecificationVersion</code>.
    /// </summary>
    public sealed class TcgSpecificationVersion : Asn1Encodable
    {
        /// <summary>
        /// Gets the major version.
        /// </summary>
        public int MajorVersion { get; init; }

        /// <summary>
        /// Gets the minor version.
        /// </summary>
        public int MinorVersion { get; init; }

        /// <summary>
        /// Gets the revision.
        /// </summary>
        public int Revision { get; init; }

        /// <summary>
        /// Encodes the three numbers as integers in the order major, minor, revision.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(
                new DerInteger(MajorVersion),
                new DerInteger(MinorVersion),
                new DerInteger(Revision)
            );
        }

        /// <summary>
        /// Constructs a object of the <see cref="TcgSpecificationVersion"/> sequence.
        /// </summary>
        /// <param name="majorVersion"> The major version </param>
        /// <param name="minorVersion"> The minor version </param>
        /// <param name="revision"> The revision </param>
        public TcgSpecificationVersion(int majorVersion, int minorVersion, int revision)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            Revision = revision;
        }
    }
}
