/*
 * Immutable record describing one equipment item in query results; Id and Name must be set when
 * the object is created.
 */
using System;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;

public sealed record GetEquipmentResponse
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public string? Code { get; init; }
    public Guid? CompanyId { get; init; }
    public Guid? FarmGroupId { get; init; }
    public bool IsVisible { get; init; }
    public string? Comment { get; init; }
    public DateTime? PurchaseDate { get; init; }
    public DateTime? LastControlDate { get; init; }
    public bool IsSelfPropelled { get; init; }
    /// <summary>
    /// KindId is a non-nullable int, so it is 0 when not set, unlike the nullable properties.
    /// </summary>
    public int KindId { get; init; }
    public decimal? Capacity { get; init; }
    public decimal? HorsePower { get; init; }
    public Guid? CapacityUnitId { get; init; }
}
