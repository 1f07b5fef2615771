namespace Lanlavik.PV.Common.Economic
{
    /// <summary>Supply cost kinds as the economic margin print names them: the purchase price excluding tax is the recorded purchase price.</summary>
    public enum SupplyCostKinds
    {
        AchatHT = SupplyCostKind.RecordedUnitPurchasePrice
    }
}
