namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Which plots the plot/action/supply print takes (its filter's PlotKindUsed, an int): every plot, the main plots
    /// only, or (any other value) the other plots only.
    /// </summary>
    public static class PlotKindUsed
    {
        public const int All = 0;

        public const int Main = 1;

        public const int Others = 2;
    }
}
