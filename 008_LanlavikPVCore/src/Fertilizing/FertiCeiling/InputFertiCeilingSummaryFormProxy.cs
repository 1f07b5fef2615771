namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFertiCeilingSummaryForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFertiCeilingSummaryFormProxy : UIFormProxy<InputFertiCeilingSummaryFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFertiCeilingSummaryForm();
        }
    }
}
