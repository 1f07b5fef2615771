namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// The part of a worked field's supply detail that every supply kind shares.
/// </summary>
public interface IWorkedFieldSupplyDetail
{
    Guid FieldId { get; set; }

    decimal? Dose { get; set; }

    decimal? Quantity { get; set; }

    Guid SupportId { get; set; }
}
