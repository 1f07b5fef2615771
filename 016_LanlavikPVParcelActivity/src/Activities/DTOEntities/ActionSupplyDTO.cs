/*
 * Immutable record describing one supply used in an action: required ids and a domain number,
 * optional treatment, fertilizer and producer details, an optional action, and its batch-number
 * entries. Every property is init-only, so values come from object initializers or
 * with-expressions, and the sealed record compares instances by property values.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record ActionSupplyDTO
{
    public Guid ActionId
    {
        get;
        init;
    }

    public Guid SupplyId
    {
        get;
        init;
    }

    public Guid? TreatmentKindId
    {
        get;
        init;
    }

    public Guid? TargetId
    {
        get;
        init;
    }

    public int DomainId
    {
        get;
        init;
    }

    public decimal? Pmg
    {
        get;
        init;
    }

    public string? Comment
    {
        get;
        init;
    }

    public short? FertilizerApplicationMethodId
    {
        get;
        init;
    }

    public string? R10Waste
    {
        get;
        init;
    }

    public bool? SludgeApplication
    {
        get;
        init;
    }

    public DateTime? TreatmentDate
    {
        get;
        init;
    }

    public Guid? ProducerId
    {
        get;
        init;
    }

    public short? TreatmentOriginId
    {
        get;
        init;
    }

    public short? EffluentTreatmentId
    {
        get;
        init;
    }

    public ActionDTO? Action
    {
        get;
        init;
    }

    public IReadOnlyCollection<ActionSupplySupplyBatchNumberDTO> ActionSupplySupplyBatchNumbers
    {
        get;
        init;
    }

    public ActionSupplyDTO()
    {
        // The constructor sets an empty collection so the property is not null by default; an
        // initializer can still replace it, because init setters run after the constructor.
        ActionSupplySupplyBatchNumbers = [];
    }
}
