namespace Lanlavik.PV.Shared;

/// <summary>
/// How a partner user consumes the data of a domain. Sent over HTTP as the text "OWNER" or
/// "THIRD-PARTY" (see <see cref="DataConsumptionModesJsonConverter"/>).
/// </summary>
public enum DataConsumptionModes
{
    /// <summary>
    /// No mode known; also what any unknown text reads as.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// The partner owns the data.
    /// </summary>
    Owner = 1,

    /// <summary>
    /// The partner reads the data of others as a third party.
    /// </summary>
    ThirdParty = 2
}
