namespace Lanlavik.PV.Core.Settings
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputBotanicalSpeciesSettingsForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputBotanicalSpeciesSettingsFormProxy : UIFormProxy<InputBotanicalSpeciesSettingsFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputBotanicalSpeciesSettingsForm();
        }
    }
}
