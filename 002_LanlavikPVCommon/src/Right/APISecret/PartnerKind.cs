namespace Lanlavik.PV.Common.Right.APISecret
{
    /// <summary>
    /// The partners an API secret is generated for (the secret generation screen's lookup); the value is the
    /// operation id the authentication service keeps the partner's secret under.
    /// </summary>
    public enum PartnerKind
    {
        None = 0
    }
}
