namespace Lanlavik.PV.Common
{
    /// <summary>Kind of the business kind of a map sheet (PV.SheetBusinessKind.SheetBusinessKindKindId).</summary>
    public enum SheetBusinessKindKind
    {
        Undefined = 0,
        FertilizingPlot = 1
    }
}
