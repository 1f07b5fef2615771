namespace Lanlavik.PV.Core.Farmtrack
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="WizardFarmtrackImportForm"/>: makes the form, keeps it while it is open.</summary>
    public class WizardFarmtrackImportFormProxy : UIFormProxy<WizardFarmtrackImportFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new WizardFarmtrackImportForm();
        }
    }
}
