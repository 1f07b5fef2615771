namespace Lanlavik.PV.Core.Equipment
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFarmEquipmentForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFarmEquipmentFormProxy : UIFormProxy<InputFarmEquipmentFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFarmEquipmentForm();
        }
    }
}
