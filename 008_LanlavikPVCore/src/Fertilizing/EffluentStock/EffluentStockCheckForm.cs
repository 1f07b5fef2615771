using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// The window the ferti screen opens to check the effluent stocks: it shows the effluent stock check control, on the
    /// form's data context (the ferti module).
    /// </summary>
    public class EffluentStockCheckForm : UIForm
    {
        /// <summary>
        /// The form's content is the effluent stock check control.
        /// </summary>
        public EffluentStockCheckForm()
        {
            Content = new EffluentStockCheckControl();
        }
    }
}
