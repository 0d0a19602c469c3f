namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-platformManufacturerStr</code> attribute.
    /// </summary>
    public sealed class PlatformManufacturerStrAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the manufacturer string.
        /// </summary>
        public string Utf8String { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtPlatformManufacturerStr;

        /// <summary>
        /// Encodes the manufacturer string as UTF-8, followed by the attribute OID.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new DerUtf8String(Utf8String), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="PlatformManufacturerStrAttribute"/> sequence.
        /// </summary>
        /// <param name="utf8String"> The manufacturer string </param>
        public PlatformManufacturerStrAttribute(string utf8String)
        {
            Utf8String = utf8String;
        }
    }
}
