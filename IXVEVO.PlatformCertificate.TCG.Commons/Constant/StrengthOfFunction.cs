namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    /// <summary>
    /// The Common Criteria strength of function.
    /// </summary>
    public enum StrengthOfFunction
    {
        Basic = 0,
        Medium = 1,
        High = 2
    }
}
