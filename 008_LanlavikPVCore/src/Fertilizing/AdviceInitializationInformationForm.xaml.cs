/*
 * Form whose data context is the module hosting it.
 */
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class AdviceInitializationInformationForm : UIForm
    {
        public AdviceInitializationInformationForm(IUIModule hostModule)
        {
            // Set before InitializeComponent, so the markup's bindings start with the host module
            // as their source.
            DataContext = hostModule;
            InitializeComponent();
        }
    }
}
