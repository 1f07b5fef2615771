namespace Lanlavik.PV.GeofoliaConsent;

using Lanlavik.PV.Shared;

/// <summary>
/// Request parameters for partner user synchronization from Geofolia API.
/// </summary>
/// <param name="PartnerId">The source partner identifier.</param>
/// <param name="UserId">Optional - A specific user GUID to synchronize.</param>
/// <param name="DataConsumptionModes">Optional - Filter users by their allowed consumption modes.</param>
/// <param name="DomainId">Optional - Filter users by domain (tenant) ID.</param>
public sealed record PartnerUser(
    Guid PartnerId,
    Guid? UserId,
    DataConsumptionModes DataConsumptionModes,
    int DomainId);
