namespace Lanlavik.PV.Core.Third.Farm
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFarmForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFarmFormProxy : UIFormProxy<InputFarmFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFarmForm();
        }
    }
}
