namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    /// <summary>
    /// The status of a component or property in a delta platform certificate.
    /// </summary>
    public enum AttributeStatus
    {
        Added = 0,
        Modified = 1,
        Removed = 2
    }
}
