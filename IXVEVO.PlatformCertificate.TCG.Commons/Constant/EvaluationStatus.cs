namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    /// <summary>
    /// The status of a Common Criteria evaluation.
    /// </summary>
    public enum EvaluationStatus
    {
        DesignedToMeet = 0,
        EvaluationInProgress = 1,
        EvaluationCompleted = 2
    }
}
