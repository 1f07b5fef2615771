using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Amount kinds as the operation detail print names them: amounts excluding tax.</summary>
    public enum enumAmountKind
    {
        Excluding = AmountKinds.Ht
    }
}
