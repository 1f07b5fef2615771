namespace Lanlavik.PV.Common.List.Fertiliser
{
    /// <summary>
    /// The formulated supply kinds the fertilizer rule checks as organic effluents (conventional, of wine, of fruit); their
    /// ids are not in the first commit, the numbers are chosen here past those of SupplyKinds.
    /// </summary>
    public enum SupplyKindFormulated
    {
        OrganicConventionnalEffluent = 75,
        OrganicConventionnalEffluentWine = 76,
        OrganicConventionnalEffluentFruit = 77
    }
}
