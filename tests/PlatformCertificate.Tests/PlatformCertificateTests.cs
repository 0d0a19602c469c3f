/*
 * Checks the DER encodings of TCG platform certificate attributes built with BouncyCastle. Each
 * test builds a model object, encodes it, parses the bytes back into ASN.1 elements, and walks
 * them by position and context tag. Several tests also rebuild the model from the parsed value to
 * prove the round trip. An attribute is read as a two-element sequence with its value first and
 * its OID second. Further tests cover the lookup tables, hex-to-octet conversion, and how empty
 * optional fields are left out or read back as defaults.
 */
namespace PlatformCertificate.Tests;

using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
using IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute;
using IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier;
using IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;
using IXVEVO.PlatformCertificate.TCG.Commons.Utilities;
using Org.BouncyCastle.Asn1;
using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;
using Org.BouncyCastle.X509;
using Xunit;
using Version = IXVEVO.PlatformCertificate.TCG.Commons.Constant.Version;

public class PlatformCertificateTests
{
    /// <summary>
    /// Re-parses the DER bytes so assertions see what a reader of the encoding would see; the cast
    /// fails unless the encoding is a sequence.
    /// </summary>
    private static Asn1Encodable[] Decode(Asn1Encodable value) =>
        ((Asn1Sequence)Asn1Object.FromByteArray(value.GetDerEncoded())).ToArray();

    /// <summary>
    /// Checks the context tag number, then reads the content as an implicitly tagged sequence and
    /// returns its elements.
    /// </summary>
    private static Asn1Encodable[] Tagged(Asn1Encodable element, int tagNo)
    {
        var tagged = (Asn1TaggedObject)element;
        Assert.Equal(tagNo, tagged.TagNo);
        return Asn1Sequence.GetInstance(tagged, false).ToArray();
    }

    /// <summary>
    /// Reads any ASN.1 string type, so checks hold whichever string type the encoder chose.
    /// </summary>
    private static string Text(Asn1Encodable element) => ((IAsn1String)element).GetString();

    /// <summary>
    /// Wraps a parsed value with an attribute OID, in the form the attribute constructors read back
    /// from.
    /// </summary>
    private static X509Attribute ReadBack(DerObjectIdentifier id, Asn1Encodable value) =>
        new(id.Id, Asn1Object.FromByteArray(value.GetDerEncoded()));

    [Fact]
    public void PlatformAttributesEncodeTheirValueThenTheirOid()
    {
        var attributes = new (Asn1Encodable Attribute, string Value, string Oid)[]
        {
            (new PlatformManufacturerStrAttribute("Contoso"), "Contoso", "2.23.133.5.1.1"),
            (new PlatformManufacturerIdAttribute("1.3.6.1.4.1.11"), "1.3.6.1.4.1.11", "2.23.133.5.1.2"),
            (new PlatformModelAttribute("Model 9"), "Model 9", "2.23.133.5.1.4"),
            (new PlatformVersionAttribute("1.0"), "1.0", "2.23.133.5.1.5"),
            (new PlatformSerialAttribute("SN-1"), "SN-1", "2.23.133.5.1.6"),
        };

        foreach (var (attribute, value, oid) in attributes)
        {
            var elements = Decode(attribute);
            // The value sits in the first slot as a UTF8String.
            Assert.Equal(value, ((DerUtf8String)elements[0]).GetString());
            Assert.Equal(oid, ((DerObjectIdentifier)elements[1]).Id);
        }

        // The configuration URI value is itself a sequence whose first element is the URI text.
        var uri = Decode(new PlatformConfigUriAttribute(new UriReference("https://example.com/p.xml")));
        Assert.Equal("https://example.com/p.xml", Text(((Asn1Sequence)uri[0])[0]));
        Assert.Equal("2.23.133.5.1.3", ((DerObjectIdentifier)uri[1]).Id);
    }

    [Fact]
    public void PlatformConfigurationEncodesComponentsAndProperties()
    {
        // Class value 00090003, which the lookup test maps to the WLAN MAC address type.
        var tcg = new ComponentClassRegistry(ComponentClassRegistry.Enumerated.Tcg);
        var component = new ComponentIdentifier(
            new ComponentClass(tcg, "00090003"), "Contoso", "WLAN", "S1", "R2", true,
            new List<ComponentAddress> { new(AddressType.CreateInstanceByComponentClassValue("00090003"), "00:11:22:33:44:55") },
            new CertificateIdentifier(genericCertIdentifier: new IssuerSerial(new GeneralNames(new GeneralName(GeneralName.DnsName, "ca.example.com")), 7)),
            new UriReference("https://example.com/c.cer"),
            AttributeStatus.Removed);
        var attribute = new PlatformConfigurationAttribute(new PlatformConfiguration(
            new List<ComponentIdentifier> { component },
            platformProperties: new List<Properties> { new("vPro", "true", AttributeStatus.Added) }));

        var elements = Decode(attribute);
        Assert.Equal("2.23.133.5.1.7.2", ((DerObjectIdentifier)elements[1]).Id);
        var configuration = ((Asn1Sequence)elements[0]).ToArray();

        // Tag 0 holds the component list, and its first entry is the component's own field
        // sequence.
        var fields = ((Asn1Sequence)Tagged(configuration[0], 0)[0]).ToArray();
        var componentClass = (Asn1Sequence)fields[0];
        Assert.Equal("2.23.133.18.3.1", ((DerObjectIdentifier)componentClass[0]).Id);
        // The hex class value becomes four octets: "00090003" gives 0, 9, 0, 3.
        Assert.Equal(new byte[] { 0, 9, 0, 3 }, ((Asn1OctetString)componentClass[1]).GetOctets());
        Assert.Equal(new[] { "Contoso", "WLAN" }, new[] { Text(fields[1]), Text(fields[2]) });
        // After class, manufacturer and model come eight optional fields, all present here, under
        // tags 0 to 7 in order.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, fields.Skip(3).Select(f => ((Asn1TaggedObject)f).TagNo));
        // Tag 2 is an implicitly tagged OID, and tag 3 is the boolean passed as true.
        Assert.Equal("1.3.6.1.4.1", DerObjectIdentifier.GetInstance((Asn1TaggedObject)fields[5], false).Id);
        Assert.True(DerBoolean.GetInstance((Asn1TaggedObject)fields[6], false).IsTrue);
        // Tag 4 holds the address list; its entry pairs the address type OID with the MAC text.
        var address = (Asn1Sequence)Tagged(fields[7], 4)[0];
        Assert.Equal("2.23.133.17.2", ((DerObjectIdentifier)address[0]).Id);
        Assert.Equal("00:11:22:33:44:55", Text(address[1]));
        // The certificate identifier at tag 5 holds the issuer-and-serial passed as
        // genericCertIdentifier, under its own tag 1.
        Assert.Equal(1, ((Asn1TaggedObject)Tagged(fields[8], 5)[0]).TagNo);
        Assert.Equal("https://example.com/c.cer", Text(Tagged(fields[9], 6)[0]));
        // AttributeStatus.Removed encodes as the integer 2.
        Assert.Equal(2, DerInteger.GetInstance((Asn1TaggedObject)fields[10], false).IntValueExact);

        // Platform properties sit under tag 2 in the second slot, and Added encodes as 0.
        var property = ((Asn1Sequence)Tagged(configuration[1], 2)[0]).ToArray();
        Assert.Equal(new[] { "vPro", "true" }, new[] { Text(property[0]), Text(property[1]) });
        Assert.Equal(0, DerInteger.GetInstance((Asn1TaggedObject)property[2], false).IntValueExact);
    }

    [Fact]
    public void TbbSecurityAssertionsEncodeAndReadBack()
    {
        var assertions = new TbbSecurityAssertions(
            Version.V1, true,
            new CommonCriteriaMeasures("3.1", EvaluationAssuranceLevel.Level4, EvaluationStatus.EvaluationCompleted, true, StrengthOfFunction.High, "1.2.3", targetUri: new UriReference("https://example.com/t")),
            new FipsLevel("140-2", SecurityLevel.Level3, false),
            MeasurementRootType.Physical, "https://example.com/iso");
        var encoded = Decode(new TbbSecurityAssertionsAttribute(assertions));
        Assert.Equal("2.23.133.2.19", ((DerObjectIdentifier)encoded[1]).Id);

        var fields = ((Asn1Sequence)encoded[0]).ToArray();
        // Version.V1 encodes as 0.
        Assert.Equal(0, ((DerInteger)fields[0]).IntValueExact);
        var cc = Tagged(fields[1], 0);
        Assert.Equal("3.1", Text(cc[0]));
        // Level4 encodes as 4 and EvaluationCompleted as 2.
        Assert.Equal(new[] { 4, 2 }, new[] { ((DerInteger)cc[1]).IntValueExact, ((DerInteger)cc[2]).IntValueExact });
        Assert.True(((DerBoolean)cc[3]).IsTrue);
        // Only the three optional values that were passed appear, under tags 0, 1 and 4.
        Assert.Equal(new[] { 0, 1, 4 }, cc.Skip(4).Select(f => ((Asn1TaggedObject)f).TagNo));
        var fips = Tagged(fields[2], 1);
        Assert.Equal(3, ((DerInteger)fips[1]).IntValueExact);
        // The measurement root type sits under tag 2 as an implicit integer, with Physical
        // encoding as 4.
        Assert.Equal(2, ((Asn1TaggedObject)fields[3]).TagNo);
        Assert.Equal(4, DerInteger.GetInstance((Asn1TaggedObject)fields[3], false).IntValueExact);
        // The ISO 9000 flag and URI follow untagged.
        Assert.True(((DerBoolean)fields[4]).IsTrue);
        Assert.Equal("https://example.com/iso", Text(fields[5]));

        // Builds the attribute from the parsed value and checks that every field comes back
        // unchanged, with absent optionals read as null.
        var read = new TbbSecurityAssertionsAttribute(ReadBack(TbbSecurityAssertionsAttribute.Id, assertions)).TbbSecurityAssertions;
        Assert.Equal(Version.V1, read.Version);
        Assert.Equal(("3.1", EvaluationAssuranceLevel.Level4, EvaluationStatus.EvaluationCompleted, true), (read.CcInfo.Version, read.CcInfo.AssuranceLevel, read.CcInfo.EvaluationStatus, read.CcInfo.Plus));
        Assert.Equal((StrengthOfFunction.High, "1.2.3", null, null), (read.CcInfo.StrengthOfFunction, read.CcInfo.ProfileOid, read.CcInfo.ProfileUri, read.CcInfo.TargetOid));
        Assert.Equal("https://example.com/t", read.CcInfo.TargetUri.UniformResourceIdentifier);
        Assert.Equal(("140-2", SecurityLevel.Level3, false), (read.FipsLevel.Version, read.FipsLevel.Level, read.FipsLevel.Plus));
        Assert.Equal(MeasurementRootType.Physical, read.RtmType);
        Assert.True(read.Iso9000Certified);
        Assert.Equal("https://example.com/iso", read.Iso9000Uri);
    }

    [Fact]
    public void TcgPlatformSpecificationEncodesAndReadsBack()
    {
        var specification = new TcgPlatformSpecification(new TcgSpecificationVersion(2, 0, 164), "1");
        var encoded = Decode(new TcgPlatformSpecificationAttribute(specification));
        Assert.Equal("2.23.133.2.17", ((DerObjectIdentifier)encoded[1]).Id);
        // Platform class "1" is padded on the left to four octets.
        Assert.Equal(new byte[] { 0, 0, 0, 1 }, ((Asn1OctetString)((Asn1Sequence)encoded[0])[1]).GetOctets());

        var read = new TcgPlatformSpecificationAttribute(ReadBack(TcgPlatformSpecificationAttribute.Id, specification)).TcgPlatformSpecificationSequence;
        Assert.Equal(new[] { 2, 0, 164 }, new[] { read.Version.MajorVersion, read.Version.MinorVersion, read.Version.Revision });
        // When read back, the class becomes its octets in hex, joined by hyphens.
        Assert.Equal("00-00-00-01", read.PlatformClass);
    }

    [Fact]
    public void TcgCredentialTypeEncodesReadsBackAndNamesItself()
    {
        var oid = new CredentialType(CredentialType.Enumerated.DeltaPlatform).ToDerObjectIdentifier();
        var encoded = Decode(new TcgCredentialTypeAttribute(oid));
        // The credential type OID is the value, followed by the attribute's own OID.
        Assert.Equal(new[] { "2.23.133.8.5", "2.23.133.2.25" }, encoded.Select(e => ((DerObjectIdentifier)e).Id));

        var read = new TcgCredentialTypeAttribute(ReadBack(TcgCredentialTypeAttribute.Id, oid));
        Assert.Equal("DeltaPlatform", read.GetCredentialTypeDisplayName());
        Assert.Equal("TcgCredentialType: 2.23.133.8.5 (DeltaPlatform)", read.ToString());
        Assert.Equal("DeltaPlatform", read.ToKeyValuePairs()["CredentialTypeString"]);
        // Another registered credential OID maps to its own display name.
        Assert.Equal("Platform", new TcgCredentialTypeAttribute(new DerObjectIdentifier("2.23.133.8.2")).GetCredentialTypeDisplayName());
        // The credential type alone encodes as a one-element sequence holding its OID.
        Assert.Equal(new DerSequence(oid), new TcgCredentialType(new CredentialType(CredentialType.Enumerated.DeltaPlatform)).ToAsn1Object());
    }

    [Fact]
    public void UnregisteredCredentialOidHasNoDisplayName()
    {
        var attribute = new TcgCredentialTypeAttribute(new DerObjectIdentifier("1.2.3.4"));
        // An OID outside the table has no name, so ToString leaves out the bracketed name and the
        // pairs hold only the OID.
        Assert.Null(attribute.GetCredentialTypeDisplayName());
        Assert.Equal("TcgCredentialType: 1.2.3.4", attribute.ToString());
        Assert.Equal(new[] { "Oid" }, attribute.ToKeyValuePairs().Keys);
    }

    [Fact]
    public void LookupsMapClassesAlgorithmsAndHex()
    {
        Assert.Equal(AddressType.Enumerated.WlanMac, AddressType.CreateInstanceByComponentClassValue("00090003").Type);
        Assert.Equal(AddressType.Enumerated.BluetoothMac, AddressType.CreateInstanceByComponentClassValue("00090004").Type);
        Assert.Equal(AddressType.Enumerated.EthernetMac, AddressType.CreateInstanceByComponentClassValue("00090006").Type);
        // A null class value falls back to the Ethernet MAC type.
        Assert.Equal(AddressType.Enumerated.EthernetMac, AddressType.CreateInstanceByComponentClassValue(null).Type);
        Assert.Equal("sha256WithRSAEncryption", SignatureAlgorithms.SignatureAlgorithmsDict["1.2.840.113549.1.1.11"]);
        // Odd-length hex "1A2" gives the bytes 01 A2, left-padded with zeros to the four
        // requested.
        Assert.Equal(new byte[] { 0, 0, 1, 0xA2 }, OctetConverter.GetOctetByteArray("1A2", 4));
    }

    [Theory]
    [InlineData("00090007")]
    [InlineData("00090008")]
    [InlineData("00090009")]
    public void CellularClassValueHasNoAddressType(string classValue)
    {
        // These class values have no address type and are refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => AddressType.CreateInstanceByComponentClassValue(classValue));
    }

    [Fact]
    public void OctetConverterPadsTruncatesAndRejectsBadHex()
    {
        Assert.Equal(new byte[] { 0, 0, 0, 0xFF }, OctetConverter.GetOctetByteArray("FF", 4));
        // Hex longer than the requested size keeps only the trailing bytes: four bytes cut to two
        // leave 03, 04.
        Assert.Equal(new byte[] { 0x03, 0x04 }, OctetConverter.GetOctetByteArray("01020304", 2));
        // Text that is not hex gives an empty array, and a component class built from such text
        // encodes an empty octet string.
        Assert.Empty(OctetConverter.GetOctetByteArray("XYZ", 4));
        Assert.Empty(Asn1OctetString.GetInstance(((Asn1Sequence)new ComponentClass(new ComponentClassRegistry(ComponentClassRegistry.Enumerated.Dmtf), "nothex").ToAsn1Object())[1]).GetOctets());
    }

    [Fact]
    public void OptionalFieldsAreLeftOut()
    {
        // The empty serial and empty address list are dropped, leaving class, manufacturer, model
        // and one field under tag 2.
        var component = (Asn1Sequence)new ComponentIdentifier(new ComponentClass(new ComponentClassRegistry(ComponentClassRegistry.Enumerated.Ietf), "00030003"), "M", "X", string.Empty, componentAddresses: new List<ComponentAddress>()).ToAsn1Object();
        Assert.Equal(4, component.Count);
        Assert.Equal(2, ((Asn1TaggedObject)component[3]).TagNo);

        // An empty ISO 9000 URI is dropped, leaving only the version and the false flag.
        var assertions = (Asn1Sequence)new TbbSecurityAssertions(Version.V1, false, iso9000Uri: string.Empty).ToAsn1Object();
        Assert.Equal(2, assertions.Count);
        Assert.False(((DerBoolean)assertions[1]).IsTrue);

        // Empty component and property lists give an empty configuration sequence.
        Assert.Empty((Asn1Sequence)new PlatformConfiguration(new List<ComponentIdentifier>(), platformProperties: new List<Properties>()).ToAsn1Object());
        // A property without a status keeps two elements, a URI reference with an empty hash keeps
        // only the URI, and common criteria with an empty profile OID keep four fields.
        Assert.Equal(2, ((Asn1Sequence)new Properties("a", "b").ToAsn1Object()).Count);
        Assert.Single((Asn1Sequence)new UriReference("u", hashValue: string.Empty).ToAsn1Object());
        Assert.Equal(4, ((Asn1Sequence)new CommonCriteriaMeasures("3.1", EvaluationAssuranceLevel.Level1, EvaluationStatus.DesignedToMeet, false, profileOid: string.Empty).ToAsn1Object()).Count);
    }

    [Fact]
    public void ShortSequencesReadTheirFieldsOrDefaults()
    {
        // A sequence holding just the version integer reads back as V1 with no RTM type.
        var tbb = new TbbSecurityAssertions(new DerSequence(new DerInteger(0)));
        Assert.Equal(Version.V1, tbb.Version);
        Assert.Null(tbb.RtmType);
        // Encoding without optional fields and reading back keeps the ISO 9000 flag and leaves the
        // RTM type null.
        var certified = new TbbSecurityAssertions(Asn1Object.FromByteArray(new TbbSecurityAssertions(Version.V1, true).GetDerEncoded()));
        Assert.True(certified.Iso9000Certified);
        Assert.Null(certified.RtmType);
        // An empty version sequence with no class octets reads as major version 0 and an empty
        // platform class.
        var spec = new TcgPlatformSpecification(new DerSequence(new DerSequence()));
        Assert.Equal(string.Empty, spec.PlatformClass);
        Assert.Equal(0, spec.Version.MajorVersion);
    }
}
