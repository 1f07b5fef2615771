namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotService
    {
        /// <summary>The stored "no" of the plot crop's yes/no fields (IsCropPerennial...), which the parcels generation
        /// compares them with.</summary>
        private const short False = 0;
    }
}
