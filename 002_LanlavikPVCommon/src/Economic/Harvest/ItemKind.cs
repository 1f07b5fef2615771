namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>The kind of a harvest stock movement a price detail comes from.</summary>
    public enum ItemKind
    {
        Undefined = 0,
        BeginStock = 1,
        EndingStock = 2,
        Harvest = 3,
        WoodyHarvest = 4,
        Commercial = 5,
        CommercialVariety = 6,
        HarvestInvoice_Sale = 7,
        HarvestMovement_Input = 8,
        HarvestMovement_Output = 9,
        HarvestMovement_Withdrawal = 10,
        HarvestMovement_Loss = 11
    }
}
