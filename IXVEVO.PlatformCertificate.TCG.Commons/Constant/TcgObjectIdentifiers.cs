namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// The TCG attribute OIDs of the Platform Certificate Profile that the attribute classes
    /// write after their values.
    /// </summary>
    public static class TcgObjectIdentifiers
    {
        public static DerObjectIdentifier TcgAtPlatformManufacturerStr { get; } = new("2.23.133.5.1.1");
        public static DerObjectIdentifier TcgAtPlatformManufactureId { get; } = new("2.23.133.5.1.2");
        public static DerObjectIdentifier TcgAtPlatformConfigUri { get; } = new("2.23.133.5.1.3");
        public static DerObjectIdentifier TcgAtPlatformModel { get; } = new("2.23.133.5.1.4");
        public static DerObjectIdentifier TcgAtPlatformVersion { get; } = new("2.23.133.5.1.5");
        public static DerObjectIdentifier TcgAtPlatformSerial { get; } = new("2.23.133.5.1.6");
        public static DerObjectIdentifier TcgAtPlatformConfigurationV2 { get; } = new("2.23.133.5.1.7.2");
        public static DerObjectIdentifier TcgAtTcgPlatformSpecification { get; } = new("2.23.133.2.17");
        public static DerObjectIdentifier TcgAtTbbSecurityAssertions { get; } = new("2.23.133.2.19");
        public static DerObjectIdentifier TcgAtTcgCredentialType { get; } = new("2.23.133.2.25");
    }
}
