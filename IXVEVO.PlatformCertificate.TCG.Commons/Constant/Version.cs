namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    /// <summary>
    /// The TCG <code>Version</code> of a TBB security assertions sequence.
    /// </summary>
    public enum Version
    {
        V1 = 0
    }
}
