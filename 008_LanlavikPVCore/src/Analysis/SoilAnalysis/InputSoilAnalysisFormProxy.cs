namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputSoilAnalysisForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputSoilAnalysisFormProxy : UIFormProxy<InputSoilAnalysisFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputSoilAnalysisForm();
        }
    }
}
