namespace Lanlavik.PV.Core.Economic.Equipment
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputEquipmentPriceForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputEquipmentPriceFormProxy : UIFormProxy<InputEquipmentPriceFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputEquipmentPriceForm();
        }
    }
}
