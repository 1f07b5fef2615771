/*
 * Three immutable records describe the link between an action and a support within a domain.
 * ActionSupportDTO holds the identifiers, the optional details and four collections of child
 * entries. The equipment and harvest records repeat the ActionId, SupportId and DomainId key, and
 * each can reference its parent ActionSupportDTO.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record ActionSupportDTO
{
    public Guid ActionId { get; init; }
    public Guid SupportId { get; init; }
    public int DomainId { get; init; }
    public Guid? SPEKindId { get; init; }
    public Guid? ZNTKindId { get; init; }
    public Guid? GrowthStageId { get; init; }
    public decimal? WorkedSurface { get; init; }
    public int? SupportOrder { get; init; }
    public string? Comment { get; init; }
    public Guid RecognitionId { get; init; }
    public Guid? GuidanceId { get; init; }
    public short? PhenologicalStageId { get; init; }

    public ActionDTO? Action { get; init; }
    public GrowthStageDTO? GrowthStage { get; init; }
    public SupportDTO? Support { get; init; }
    /// <summary>
    /// The four collections start empty, but their nullable type lets an initializer set them to
    /// null, so code that reads them should check for null.
    /// </summary>
    public IReadOnlyCollection<ActionSupportEquipmentDTO>? ActionSupportEquipments { get; init; } = [];
    public IReadOnlyCollection<ActionSupportHarvestDTO>? ActionSupportHarvests { get; init; } = [];
    public IReadOnlyCollection<ActionSupportSupplyDTO>? ActionSupportSupplies { get; init; } = [];
    public IReadOnlyCollection<ActionSupportThirdDTO>? ActionSupportThirds { get; init; } = [];
}

public sealed record ActionSupportEquipmentDTO
{
    public Guid ActionId { get; init; }
    public Guid SupportId { get; init; }
    public Guid EquipmentId { get; init; }
    public int DomainId { get; init; }
    public decimal? Duration { get; init; }
    public int? SupportOrder { get; init; }
    /// <summary>
    /// Back-reference to the parent record, which may also list this entry among its equipments.
    /// </summary>
    public ActionSupportDTO? ActionSupport { get; init; }
}

public sealed record ActionSupportHarvestDTO
{
    public Guid SupportId { get; init; }
    public Guid ActionId { get; init; }
    public Guid HarvestId { get; init; }
    public Guid UnitId { get; init; }
    public int DomainId { get; init; }
    public int? SupportOrder { get; init; }

    public ActionSupportDTO? ActionSupport { get; init; }
    /// <summary>
    /// Defaults to empty and, like the parent's collections, may still be set to null.
    /// </summary>
    public IReadOnlyCollection<ActionSupportHarvestMovementDTO>? ActionSupportHarvestMovements { get; init; } = [];
}
