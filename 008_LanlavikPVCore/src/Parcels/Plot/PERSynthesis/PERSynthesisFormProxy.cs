namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="PERSynthesisForm"/>: makes the form, keeps it while it is open.</summary>
    public class PERSynthesisFormProxy : UIFormProxy<PERSynthesisFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new PERSynthesisForm();
        }
    }
}
