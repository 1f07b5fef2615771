namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Kind of farm labor.</summary>
    public enum FarmLaborKinds
    {
        NotSpecified = 0,
        Adviser = 1,
        Supplier = 2,
        Labour = 3,
        IsOwner = 4,
        Farmer = 5
    }
}
