using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Config.SheetCategory
{
    /// <summary>
    /// The detail of a sheet category (its name), on the current item of the sheet category module's list.
    /// </summary>
    public partial class InputSheetCategoryDetailControl : UIControl
    {
        public InputSheetCategoryDetailControl()
        {
            InitializeComponent();
        }
    }
}
