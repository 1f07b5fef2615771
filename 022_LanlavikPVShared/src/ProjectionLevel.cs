namespace Lanlavik.PV.Shared;

/// <summary>
/// How much of an object a read returns. Sent as a number between the ParcelActivity orchestrator
/// (018) and API (019) and from GeofoliaConsent (013): the numbers below are the ones all of them share.
/// </summary>
public enum ProjectionLevel
{
    Minimal = 0,
    Light = 1,
    Simple = 2,
    DTO = 3,
    Farm = 4,
    Full = 5,
    All = 6
}
