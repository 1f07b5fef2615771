/*
 * Immutable record shapes for an activity's per-field details: worked-field dose and quantity, a
 * fertilizer variant with optional nutrient values, harvest movements, and equipment and labor
 * durations, each tied to a field Guid.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Left unsealed, unlike the others, so GetActivityWorkedFieldFertiDetail can extend it; record
/// equality also compares the runtime type.
/// </summary>
public record GetActivityWorkedFieldDetail {
    /// <summary>
    /// Every initializer must set FieldId, while Dose and Quantity default to 0 when omitted.
    /// </summary>
    public required Guid FieldId { get; init; }
    public decimal Dose { get; init; }
    public decimal Quantity { get; init; }
}

public sealed record GetActivityWorkedFieldFertiDetail : GetActivityWorkedFieldDetail {
    /// <summary>
    /// Nullable so an unset value stays null rather than reading as 0.
    /// </summary>
    public decimal? N { get; init; }
    public decimal? P2o5 { get; init; }
    public decimal? K2o { get; init; }
    public decimal? Cao { get; init; }
    public decimal? Mgo { get; init; }
    public decimal? So3 { get; init; }
    public decimal? NMineralEquivalenceRatio { get; init; }
    public decimal? RawNMineralEquivalenceRatio { get; init; }
    public decimal? P2o5MineralEquivalenceRatio { get; init; }
    public decimal? K2oMineralEquivalenceRatio { get; init; }
    public decimal? MgoMineralEquivalenceRatio { get; init; }
    public decimal? RawNAutumnal { get; init; }
}

public sealed record GetActivityHarvestMovement {
    public Guid Id { get; init; }
    public string? Code { get; init; }
    public Guid? ExternalThirdPartyId { get; init; }
    public Guid HarvestProductId { get; init; }
    public decimal Quantity { get; init; }
    public Guid FieldId { get; init; }
    public int UnitKind { get; init; }
    public string? UnitSymbol { get; init; }
    public decimal UnitConversion { get; init; }
}

public sealed record GetActivityEquipment {
    public required Guid EquipmentId { get; init; }
    public required Guid FieldId { get; init; }
    /// <summary>
    /// Null when no duration is given, unlike the required ids.
    /// </summary>
    public decimal? Duration { get; init; }
}

public sealed record GetActivityFarmLabor {
    public required Guid FarmLaborId { get; init; }
    public required Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}
