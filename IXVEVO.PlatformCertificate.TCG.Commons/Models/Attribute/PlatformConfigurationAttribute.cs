namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-platformConfigurationV2</code> attribute.
    /// </summary>
    public sealed class PlatformConfigurationAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the platform configuration.
        /// </summary>
        public PlatformConfiguration PlatformConfiguration { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtPlatformConfigurationV2;

        /// <summary>
        /// Encodes the value first and the attribute OID second.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(PlatformConfiguration.ToAsn1Object(), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="PlatformConfigurationAttribute"/> sequence.
        /// </summary>
        /// <param name="platformConfiguration"> The platform configuration </param>
        public PlatformConfigurationAttribute(PlatformConfiguration platformConfiguration)
        {
            PlatformConfiguration = platformConfiguration;
        }
    }
}
