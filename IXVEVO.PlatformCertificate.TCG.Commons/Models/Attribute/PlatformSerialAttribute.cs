namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-platformSerial</code> attribute.
    /// </summary>
    public sealed class PlatformSerialAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the platform serial.
        /// </summary>
        public string Utf8String { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtPlatformSerial;

        /// <summary>
        /// Encodes the serial as a UTF-8 string, followed by the attribute OID.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new DerUtf8String(Utf8String), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="PlatformSerialAttribute"/> sequence.
        /// </summary>
        /// <param name="utf8String"> The platform serial </param>
        public PlatformSerialAttribute(string utf8String)
        {
            Utf8String = utf8String;
        }
    }
}
