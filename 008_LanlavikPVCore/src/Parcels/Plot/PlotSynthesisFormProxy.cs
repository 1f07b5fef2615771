namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="PlotSynthesisForm"/>: makes the form, keeps it while it is open.</summary>
    public class PlotSynthesisFormProxy : UIFormProxy<PlotSynthesisFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new PlotSynthesisForm();
        }
    }
}
