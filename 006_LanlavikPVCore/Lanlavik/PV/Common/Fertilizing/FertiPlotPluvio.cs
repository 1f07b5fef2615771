namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Rainfall of a plot used by the fertilizing calculation.</summary>
    public class FertiPlotPluvio
    {

    }
}
