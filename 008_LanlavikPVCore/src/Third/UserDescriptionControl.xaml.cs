/*
 * Code-behind for a XAML control whose constructor only loads its markup.
 */
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Third
{
    public partial class UserDescriptionControl : UIControl
    {
        public UserDescriptionControl()
        {
            InitializeComponent();
        }
    }
}
