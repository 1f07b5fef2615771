/*
 * Immutable record tying an action, supply and supply batch number together by their ids and a
 * domain number, with an optional ActionSupplyDTO reference.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record ActionSupplySupplyBatchNumberDTO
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

    public Guid SupplyBatchNumberId
    {
        get;
        init;
    }

    public int DomainId
    {
        get;
        init;
    }

    public ActionSupplyDTO? ActionSupply
    {
        get;
        init;
    }
}
