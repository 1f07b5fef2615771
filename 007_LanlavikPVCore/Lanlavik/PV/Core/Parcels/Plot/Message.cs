namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>Keys of the plot messages the services name as members (the resource files are not in the first commit):
    /// each key is the resource's name, as the plot messages written as text are named.</summary>
    public static class Message
    {
        public const string PlotDalFKCadastralPlot = "Core.Parcels.Plot.Message.PlotDalFKCadastralPlot";
    }
}
