namespace Lanlavik.PV.Shared.CacheEntities;

/// <summary>
/// The partner a user works for and how that user consumes the data (owner or third party), as
/// kept in the cache.
/// </summary>
public sealed record UserPartnerConsommationMode(Guid PartnerId, DataConsumptionModes DataConsumptionMode);
