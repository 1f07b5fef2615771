using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// The detail of an animal category, as its lookup's add command and its screen show it (bound to the items of the
    /// module).
    /// </summary>
    public partial class InputAnimalCategoryDetailControl : UIControl
    {
        public InputAnimalCategoryDetailControl()
        {
            InitializeComponent();
        }
    }
}
