namespace Lanlavik.PV.Core.Economic.FarmLabor
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFarmLaborPriceForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFarmLaborPriceFormProxy : UIFormProxy<InputFarmLaborPriceFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFarmLaborPriceForm();
        }
    }
}
