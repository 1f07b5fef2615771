namespace Lanlavik.PV.Core.Import
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="WizardImportForm"/>: makes the form, keeps it while it is open.</summary>
    public class WizardImportFormProxy : UIFormProxy<WizardImportFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new WizardImportForm();
        }
    }
}
