namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotDalService
    {
    }
}
