namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-platformManufacturerId</code> attribute.
    /// </summary>
    public sealed class PlatformManufacturerIdAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the manufacturer ID.
        /// </summary>
        public string ManufacturerId { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtPlatformManufactureId;

        /// <summary>
        /// Encodes the manufacturer ID as a UTF-8 string, followed by the attribute OID.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new DerUtf8String(ManufacturerId), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="PlatformManufacturerIdAttribute"/> sequence.
        /// </summary>
        /// <param name="manufacturerId"> The manufacturer ID </param>
        public PlatformManufacturerIdAttribute(string manufacturerId)
        {
            ManufacturerId = manufacturerId;
        }
    }
}
