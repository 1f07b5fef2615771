namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputEffluentStockForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputEffluentStockFormProxy : UIFormProxy<InputEffluentStockFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputEffluentStockForm();
        }
    }
}
