namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>The intra-plot data an import brings (PV.IEConceptSettingsDataSource.IntraPlotOptionKindId); numbers chosen.</summary>
    public enum IntraPlotDataKinds
    {
        None = 0,
        Preco = 1,
        Total = 2,
        PK = 3,
        PKCaMgPH = 4,
        Supply = 5,
        Residue = 6,
        BilanFertiPlots = 7,
        BilanMineralPlots = 8
    }
}
