namespace Lanlavik.PV.Core.Economic.Supply
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputStockPriceSupplyForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputStockPriceSupplyFormProxy : UIFormProxy<InputStockPriceSupplyFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputStockPriceSupplyForm();
        }
    }
}
