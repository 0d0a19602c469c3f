namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    /// <summary>
    /// The Common Criteria evaluation assurance level.
    /// </summary>
    public enum EvaluationAssuranceLevel
    {
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7
    }
}
