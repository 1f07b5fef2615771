namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// Which amounts an economic print shows (the printing settings' AmountKindId): amounts excluding tax, or the
    /// supply amounts. The first commit names them but gives no numbers; they are chosen here.
    /// </summary>
    public enum AmountKinds
    {
        Ht = 1,
        SupplyAmout = 2
    }
}
