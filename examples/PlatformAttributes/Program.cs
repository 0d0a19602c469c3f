// Builds a platform certificate's attributes, prints their DER, then reads three of them back.
using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
using IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute;
using IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier;
using IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Version = IXVEVO.PlatformCertificate.TCG.Commons.Constant.Version;

var tcg = new ComponentClassRegistry(ComponentClassRegistry.Enumerated.Tcg);
var nicClass = "00090002";
var configuration = new PlatformConfiguration(
    new List<ComponentIdentifier>
    {
        new(new ComponentClass(tcg, "00030003"), "Contoso", "Baseboard X1", "BB-001", "1.0", false),
        new(new ComponentClass(tcg, nicClass), "Contoso", "NIC 10G", "NIC-42", fieldReplaceable: true,
            componentAddresses: new List<ComponentAddress> { new(AddressType.CreateInstanceByComponentClassValue(nicClass), "00:11:22:33:44:55") }),
    },
    platformProperties: new List<Properties> { new("vPro", "true") });

var assertions = new TbbSecurityAssertionsAttribute(new TbbSecurityAssertions(
    Version.V1, true,
    new CommonCriteriaMeasures("3.1", EvaluationAssuranceLevel.Level4, EvaluationStatus.EvaluationCompleted, true, StrengthOfFunction.Medium),
    new FipsLevel("140-2", SecurityLevel.Level2, false), MeasurementRootType.Hybrid, "https://example.com/iso9000"));
var specification = new TcgPlatformSpecificationAttribute(new TcgPlatformSpecification(new TcgSpecificationVersion(2, 0, 164), "1"));
var credentialType = new TcgCredentialTypeAttribute(new CredentialType(CredentialType.Enumerated.Platform).ToDerObjectIdentifier());

var attributes = new (string Name, Asn1Encodable Attribute)[]
{
    ("platformManufacturerStr", new PlatformManufacturerStrAttribute("Contoso")),
    ("platformManufacturerId", new PlatformManufacturerIdAttribute("1.3.6.1.4.1.11")),
    ("platformModel", new PlatformModelAttribute("Workstation 9")),
    ("platformSerial", new PlatformSerialAttribute("SN-123456")),
    ("platformVersion", new PlatformVersionAttribute("1.0")),
    ("platformConfigUri", new PlatformConfigUriAttribute(new UriReference("https://example.com/platform.xml"))),
    ("platformConfiguration-v2", new PlatformConfigurationAttribute(configuration)),
    ("tbbSecurityAssertions", assertions),
    ("tcgPlatformSpecification", specification),
    ("tcgCredentialType", credentialType),
};

foreach (var (name, attribute) in attributes)
{
    Console.WriteLine($"{name}: {Convert.ToHexString(attribute.GetDerEncoded())}");
}

// An X509Attribute as a certificate holds it: the attribute OID, then the value read from its DER.
X509Attribute ReadBack(DerObjectIdentifier id, Asn1Encodable value) =>
    new(id.Id, Asn1Object.FromByteArray(value.GetDerEncoded()));

var tbb = new TbbSecurityAssertionsAttribute(ReadBack(TbbSecurityAssertionsAttribute.Id, assertions.TbbSecurityAssertions)).TbbSecurityAssertions;
Console.WriteLine($"read tbbSecurityAssertions: version {tbb.Version}, CC {tbb.CcInfo.Version} {tbb.CcInfo.AssuranceLevel} {tbb.CcInfo.StrengthOfFunction}, " +
    $"FIPS {tbb.FipsLevel.Version} {tbb.FipsLevel.Level}, RTM {tbb.RtmType}, ISO 9000 {tbb.Iso9000Certified} {tbb.Iso9000Uri}");

var spec = new TcgPlatformSpecificationAttribute(ReadBack(TcgPlatformSpecificationAttribute.Id, specification.TcgPlatformSpecificationSequence)).TcgPlatformSpecificationSequence;
Console.WriteLine($"read tcgPlatformSpecification: version {spec.Version.MajorVersion}.{spec.Version.MinorVersion}.{spec.Version.Revision}, class {spec.PlatformClass}");

var credential = new TcgCredentialTypeAttribute(ReadBack(TcgCredentialTypeAttribute.Id, credentialType.TcgCredentialType));
Console.WriteLine($"read {credential}");
