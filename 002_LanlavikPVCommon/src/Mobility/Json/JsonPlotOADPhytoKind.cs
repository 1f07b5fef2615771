namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A plot o a d phyto kind as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlotOADPhytoKind
    {
    }
}
