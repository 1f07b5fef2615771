namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>Category of the other credits and costs (PV.OtherCreditCostCategory ids).</summary>
    public enum OtherCreditCostCategoryKind
    {
        None = 0,
        Cost = 1,
        OtherCredit = 2,
        Operation = 3,
        ReceiptAndCropOrder = 4,
        IndemnityProducers = 5,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Credit = 6,
        /// <summary>The other costs (the cost category, as the other credits are the credit one).</summary>
        OtherCost = Cost
    }
}
