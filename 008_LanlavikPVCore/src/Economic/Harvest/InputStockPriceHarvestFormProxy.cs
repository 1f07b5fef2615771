namespace Lanlavik.PV.Core.Economic.Harvest
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputStockPriceHarvestForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputStockPriceHarvestFormProxy : UIFormProxy<InputStockPriceHarvestFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputStockPriceHarvestForm();
        }
    }
}
