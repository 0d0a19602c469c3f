namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    /// <summary>
    /// The type of the Root of Trust for Measurement (RTM).
    /// </summary>
    public enum MeasurementRootType
    {
        Static = 0,
        Dynamic = 1,
        NonHost = 2,
        Hybrid = 3,
        Physical = 4,
        Virtual = 5
    }
}
