namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-platformConfigUri</code> attribute.
    /// </summary>
    public sealed class PlatformConfigUriAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the URI reference.
        /// </summary>
        public UriReference UriReference { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtPlatformConfigUri;

        /// <summary>
        /// Encodes the URI reference first and the attribute OID second.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(UriReference.ToAsn1Object(), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="PlatformConfigUriAttribute"/> sequence.
        /// </summary>
        /// <param name="uriReference"> The URI reference </param>
        public PlatformConfigUriAttribute(UriReference uriReference)
        {
            UriReference = uriReference;
        }
    }
}
