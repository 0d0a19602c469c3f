namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-platformVersion</code> attribute.
    /// </summary>
    public sealed class PlatformVersionAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the platform version.
        /// </summary>
        public string Utf8String { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtPlatformVersion;

        /// <summary>
        /// Encodes the version as a UTF-8 string, followed by the attribute OID.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new DerUtf8String(Utf8String), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="PlatformVersionAttribute"/> sequence.
        /// </summary>
        /// <param name="utf8String"> The platform version </param>
        public PlatformVersionAttribute(string utf8String)
        {
            Utf8String = utf8String;
        }
    }
}
