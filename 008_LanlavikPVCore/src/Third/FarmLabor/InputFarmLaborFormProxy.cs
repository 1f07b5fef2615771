namespace Lanlavik.PV.Core.Third.FarmLabor
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFarmLaborForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFarmLaborFormProxy : UIFormProxy<InputFarmLaborFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFarmLaborForm();
        }
    }
}
