using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Supply cost kinds as the operation detail print names them.</summary>
    public enum enumSupplyCostKind
    {
        Detailed = SupplyCostKind.Detailed
    }
}
