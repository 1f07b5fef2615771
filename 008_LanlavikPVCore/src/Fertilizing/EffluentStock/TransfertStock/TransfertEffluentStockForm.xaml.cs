/*
 * WPF form for a transfer module: the constructor loads the XAML, then stores the module that
 * Module casts back to its concrete type.
 */
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock.TransfertStock
{
    /// <summary>
    /// Interaction logic for TransfertEffluentStockForm.xaml
    /// </summary>
    public partial class TransfertEffluentStockForm : UIForm
    {
        public new TransfertEffluentStockModule Module
        {
            // Casts the module stored by the constructor.
            get { return (TransfertEffluentStockModule)InternalModule; }
        }

        public TransfertEffluentStockForm(TransfertEffluentStockModule module)
        {
            this.InitializeComponent();
            InternalModule = module;
        }
    }
}
