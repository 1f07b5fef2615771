namespace Lanlavik.PV.Common.Export
{
    /// <summary>The kind of an export (stored as ExportKindId).</summary>
    public enum ExportKind
    {
        Empty = 0,
        PAC = 1,
        PARC = 2,
        GenericXMLPAC = 3,
        ZNT = 4,
        LOADPhyto = 5,
        FOADPhyto = 6,
        ExportPlotElmid = 7,
        ExportMeteo = 8
    }
}
