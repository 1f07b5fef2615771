namespace Lanlavik.PV.Core.Settings
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputPlotSettingsForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputPlotSettingsFormProxy : UIFormProxy<InputPlotSettingsFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputPlotSettingsForm();
        }
    }
}
