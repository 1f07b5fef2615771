namespace Lanlavik.PV.GeofoliaConsent.Web;

/// <summary>
/// Query parameters of POST partners/{id}/technical-information.
/// </summary>
public sealed class InputPostTechnicalInformationsParams
{
    /// <summary>
    /// The user to link to the partner: required for "OWNER", absent for "THIRD-PARTY".
    /// </summary>
    public Guid? UserId { get; set; }

    /// <summary>
    /// Data consumption mode code: "OWNER" or "THIRD-PARTY".
    /// </summary>
    public string DataConsumptionModeCode { get; set; }
}
